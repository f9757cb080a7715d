/*
 * Code-behind for a password-reset screen that binds the injected view model, then on Send asks it
 * to validate and sends the reset link only if HasError stays false, otherwise alerting; tapping
 * the login label navigates back to login. Both handlers catch errors and report them through
 * CommonSettings.
 */
using LorbeTo.Helpers;
using LorbeTo.ViewModels.StartViewModels;

namespace LorbeTo.Views.StartViews
{
    public partial class ForgotPasswordPage : ContentPage
    {
        private readonly ForgotPasswordPageVM _pageVM;

        public ForgotPasswordPage(ForgotPasswordPageVM pageVM)
        {
            InitializeComponent();
            // One instance serves as both field and binding context, so handlers act on the state
            // the XAML displays.
            BindingContext = _pageVM = pageVM;
        }

        private async void Send_Clicked(object sender, EventArgs e)
        {
            try
            {
                _pageVM.ValidationMedhod();
                if (!_pageVM.HasError)
                {
                    await _pageVM.SendLink();
                }
                else
                {
                    // Cleared so this failed attempt's flag doesn't block the next tap unless
                    // validation raises it again.
                    _pageVM.HasError = false;
                    await CommonSettings.ShowAlert("Please fill required fields properly", "Invalid Data", "Ok");
                }
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "LoginPage", "Please try after sometime");
            }
        }

        private async void LoginTapped(object sender, TappedEventArgs e)
        {
            try
            {
                // Disabled to block repeat taps during navigation; the finally block re-enables it
                // even if navigation throws.
                loginlbl.IsEnabled = false;
                await Shell.Current.GoToAsync("//LoginPage", true);
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "LoginPage", "Please try after sometime");
            }
            finally
            {
                loginlbl.IsEnabled = true;
            }
        }
    }
}
