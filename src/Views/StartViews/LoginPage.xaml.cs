/*
 * Code-behind for a login screen that takes its view model through the constructor and uses it as
 * the binding context. Click and tap handlers toggle password masking, validate and sign in
 * through the view model, or navigate through Shell to the registration and password-recovery
 * pages. Errors from sign-in and navigation go to a shared handler that shows a message.
 */
using LorbeTo.ViewModels.StartViewModels;
using LorbeTo.Helpers;
using Microsoft.Maui.Controls;
using System;

namespace LorbeTo.Views.StartViews
{
    public partial class LoginPage : ContentPage
    {
        private readonly LoginPageVM _pageVM;
        public LoginPage(LoginPageVM pageVM)
        {
            InitializeComponent();
            // The same instance is kept in _pageVM so the handlers can call it directly, while
            // markup bindings reach it as BindingContext.
            BindingContext = _pageVM = pageVM;
        }

        private void ShowHidePassword_Clicked(object sender, EventArgs e)
        {
            Password.IsPassword = !Password.IsPassword;
            // The icon follows the new state: an open eye while the text is masked, a closed eye
            // once it is visible.
            if (Password.IsPassword == true)
            {
                ShowHideButton.Source = "app_eyeopen_w.png";
            }
            else
            {
                ShowHideButton.Source = "app_eyeclose_w.png";
            }
        }
        private async void SignIN_Clicked(object sender, EventArgs e)
        {
            try
            {
                _pageVM.ValidationMedhod();
                // HasError is read right after validation, so this check depends on
                // ValidationMedhod running first.
                if (!_pageVM.HasError)
                {
                    await _pageVM.Login();
                }
                else
                {
                    // The flag is reset before the alert so it does not stay set into the next
                    // attempt.
                    _pageVM.HasError = false;
                    await CommonSettings.ShowAlert("Please fill required fields properly", "Invalid Data", "Ok");
                }

            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "LoginPage", "Please try after sometime");
            }
        }

        private void ChangePassword_Clicked(object sender, TappedEventArgs e)
        {
        }


        private async void CreateAccountTapped(object sender, TappedEventArgs e)
        {
            try
            {
                // Disabling the label blocks repeated taps while navigation is awaited, and the
                // finally block turns it back on whether navigation succeeds or throws.
                signuplbl.IsEnabled = false;
                await Shell.Current.GoToAsync(nameof(RegistrationPage), true);
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "LoginPage",
                    "Please try after sometime");
            }
            finally
            {
                signuplbl.IsEnabled = true;
            }
        }
        private async void ForgotPassWordTapped(object sender, TappedEventArgs e)
        {
            try
            {
                // This uses the same pattern as sign-up: the label is disabled during navigation
                // and re-enabled in finally.
                frgtpwd.IsEnabled = false;
                await Shell.Current.GoToAsync(nameof(ForgotPasswordPage), true);
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "LoginPage",
                    "Please try after sometime");
            }
            finally
            {
                frgtpwd.IsEnabled = true;
            }
        }

    }

}
