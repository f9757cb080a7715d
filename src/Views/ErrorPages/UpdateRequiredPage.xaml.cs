using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Views.MainViews;
using LorbeTo.Views.StartViews;
using Newtonsoft.Json;

namespace LorbeTo.Views.ErrorPages;

public partial class UpdateRequiredPage : ContentPage
{
    private readonly VersionUpdates _versionUpdates;
    private readonly ILoadingService _loading;
    public UpdateRequiredPage(VersionUpdates versionUpdates)
    {
        InitializeComponent();
        _versionUpdates = versionUpdates;
        _loading = new LoadingService();
    }

    private async void Update_Clicked(object sender, EventArgs e)
    {
        try
        {
            // With no link, the button does nothing.
            if (!string.IsNullOrEmpty(_versionUpdates.ApkLink))
            {
                await Launcher.OpenAsync(_versionUpdates.ApkLink);
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(UpdateRequiredPage), "Please try after sometime");
        }
    }

    /// <summary>
    /// Notifies the user when the update is mandatory, otherwise continues with the stored user credentials
    /// </summary>
    private void CheckUpdatePriority()
    {
        // Work is posted to the main thread because the snackbar and Shell navigation touch the
        // UI, while back presses arrive from a synchronous override.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // When the update is mandatory, the user only gets a notice and stays on this page;
            // skipping and back do nothing else.
            if (_versionUpdates.IsMandatory)
            {
                await CommonSettings.MakeSnackBarNotification("An update is available and required. Please update to continue.", "OK");
            }
            else
            {
                await CheckUserDetailsAsync();
            }
        });
    }

    /// <summary>
    /// Returning true always consumes the back press, so this page can never be left by back
    /// navigation; leaving happens only through the non-mandatory path.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Check version update 
        CheckUpdatePriority();
        // disable back button
        return true;
    }

    private void Skip_Clicked(object sender, EventArgs e)
    {
        CheckUpdatePriority();
    }

    /// <summary>
    /// Check the user credentional initiated from the service and navigate from concern page
    /// </summary>
    /// <returns></returns>
    private async Task CheckUserDetailsAsync()
    {
        try
        {
            // An empty or whitespace stored value means nobody is signed in, so the flow goes to
            // the login page, as the launch does, instead of restoring a session.
            var credential = Preferences.Get("UserCredentials", string.Empty);

            if (string.IsNullOrWhiteSpace(credential))
            {
                await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
                return;
            }

            // If the JSON deserializes to null, nothing happens and the user stays on this page.
            var userCredentials = JsonConvert.DeserializeObject<CustomerLoginResponseDTO>(credential);

            if (userCredentials is not null)
            {
                // Mandotory to update the Token in prefrence 
                var token = await AuthHelper.GetToken();
                // Any existing token is removed before the stored one is set, so secure storage
                // holds only the saved session's tokens.
                if (!string.IsNullOrEmpty(token))
                {
                    await AuthHelper.RemoveToken();
                }
                //  set tokens
                await AuthHelper.SetToken(userCredentials.AccessToken);

                // token refresh
                var refreshToken = await AuthHelper.GetRefreshToken();
                if (!string.IsNullOrEmpty(refreshToken))
                {
                    await AuthHelper.RemoveRefreshToken();
                }
                await AuthHelper.SetRefreshToken(userCredentials.RefreshToken);

                // State
                App.UserCredentials = userCredentials;

                // Runs after both tokens and App.UserCredentials are set, and before the home
                // screen opens.
                await AuthHelper.ResetCredential(userCredentials, true);
                await Shell.Current.GoToAsync($"//{nameof(HomePage)}");
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(UpdateRequiredPage), "Please try after sometime");
        }
    }

}
