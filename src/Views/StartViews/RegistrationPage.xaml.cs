/*
 * Code-behind for a sign-up page. It toggles password masking, allows account creation only when
 * the terms checkbox is ticked and the view model reports no validation errors, and navigates to
 * the login route or to web views showing the terms and privacy pages. Every async handler catches
 * exceptions and passes them to CommonSettings.HandleExceptionAndShow. The create and sign-in
 * handlers disable their control while work is awaited.
 */
using LorbeTo.Helpers;
using LorbeTo.ViewModels.StartViewModels;
using LorbeTo.Views.CustomControls;

namespace LorbeTo.Views.StartViews;

public partial class RegistrationPage : ContentPage
{
    readonly RegistrationPageVM _vM;
    public RegistrationPage(RegistrationPageVM vm)
	{
		InitializeComponent();
        // The same view model serves as the binding context and is kept in _vM, so handlers can
        // call validation and sign-up directly.
        BindingContext = _vM = vm;
	}

    private void ShowHidePassword_Clicked(object sender, EventArgs e)
    {
        Password.IsPassword = !Password.IsPassword;
        // The check runs after the toggle, so masked text gets the open-eye icon and visible text
        // gets the closed-eye icon.
        if (Password.IsPassword)
        {
            ShowHideButton.Source = "app_eyeopen_w.png";

        }
        else
        {
            ShowHideButton.Source = "app_eyeclose_w.png";
        }
    }

    private async void CreateAcc_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (tacCheckbox.IsChecked)
            {
                // Disabling the button stops repeated taps from starting a second sign-up while
                // SignUP is awaited. The finally block re-enables it after success, error or
                // alert.
                BtnCreateAcc.IsEnabled = false;
                // HasError is read right after this call, so validation must run first.
                _vM.ValidationMedhod();
                if (!_vM.HasError)
                {
                    await _vM.SignUP();
                }
                else
                {                    
                    await CommonSettings.ShowAlert("Please check all the fields are correct", "Info", "Ok");
                }                
            }
            else
            {
                await CommonSettings.ShowAlert("Please read and agree to the app terms of sercvice and privacy policy.","Info", "Ok");
            }                
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "RegistrationPage", "Please try after sometime");
        }
        finally
        {
            BtnCreateAcc.IsEnabled = true;
        }
    }

    private async void SigninTapped(object sender, TappedEventArgs e)
    {
        try
        {
            signinlbl.IsEnabled = false;
            // The leading "//" makes this an absolute Shell route rather than a push onto the
            // current stack.
            await Shell.Current.GoToAsync("//LoginPage",true);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "RegistrationPage", "Please try after sometime");
        }
        finally
        {
            signinlbl.IsEnabled = true;
        }
    }

    private async void tc_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // The page name is appended directly, so WebHostUrl must already end with a separator.
            await Shell.Current.Navigation.PushAsync(new CommonWebViews(CommonSettings.WebHostUrl + "term-condition.aspx?IsMobile=true"));
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "RegistrationPage", "Please try after sometime");
        }
    }

    private async void pp_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            await Shell.Current.Navigation.PushAsync(new CommonWebViews(CommonSettings.WebHostUrl + "privacy-policy.aspx?IsMobile=true"));
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "RegistrationPage", "Please try after sometime");
        }
    }
}
