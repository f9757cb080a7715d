/*
 * Runs the startup checks as a chain in which each step calls the next only when it succeeds:
 * internet, server status, app version, and then saved credentials. A failed status code or a
 * caught exception pushes ErrorPage, a server status of 503 pushes MaintenancePage, and an
 * outdated version pushes UpdateRequiredPage. With stored credentials, the tokens are restored, a
 * daily streak is created, a ResetData message is broadcast and the app goes to HomePage. Without
 * them, the app goes to LoginPage. CheckAndStartAsync skips every check and goes straight to
 * HomePage.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LorbeTo.Enums;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using LorbeTo.Views.ErrorPages;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.Messaging;
using LorbeTo.MessagingServices;

namespace LorbeTo.ViewModels.StartViewModels
{
    public partial class LoadingPageVM : ObservableObject
    {
        private readonly IStudentService _studentService;

        [ObservableProperty]
        private bool isEnable;

        public LoadingPageVM(IStudentService studentService)
        {
            _studentService = studentService;
        }

        #region CommandsStart
        [RelayCommand]
        public async Task StartFunctionAsync()
        {
            try
            {
                // When this returns false, no further step runs and no navigation happens.
                var isInternetAvailable = await CommonSettings.CheckInternetAndShow();
                if (isInternetAvailable)
                {
                    await CheckServerAsync();
                }
            }
            catch (Exception ex)
            {
                // This catch only sees exceptions that escape the internet check, because the
                // later steps catch their own.
                await HandleExceptionAsync(ex);
                await ShowErrorView();
            }
        }

        private async Task CheckServerAsync()
        {
            try
            {
                var serverResponse = await CommonSettings.GetServerStatus();
                // This tests the outer response code; the code inside Data is checked next. For
                // example, an outer 200 with Data.StatusCode 503 leads to the maintenance page.
                if (serverResponse.StatusCode == 200 && serverResponse.Data != null)
                {
                    await ProcessServerResponseAsync(serverResponse.Data);
                }
                else
                {
                    await ShowErrorView();
                }
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
                await ShowErrorView();
            }
        }

        private async Task ProcessServerResponseAsync(ServerStatus data)
        {
            switch (data.StatusCode)
            {
                // Only an inner 200 continues the chain; 503 shows maintenance, and any other
                // code, such as 500, shows the error page.
                case 200:
                      await CheckUpdatesAsync();
                    break;
                case 503:
                    await ShowMaintenanceView(data);
                    break;
                default:
                    await ShowErrorView();
                    break;
            }
        }

        private async Task CheckUpdatesAsync()
        {
            try
            {
                // The installed version string is sent to the server, which decides whether an
                // update is needed.
                var appResponse = await CommonSettings.CheckVersion(AppInfo.VersionString);
                if (appResponse.StatusCode == 200)
                {
                    await ProcessUpdateResponseAsync(appResponse);
                }
                else
                {
                    await ShowErrorView();
                }
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
                await ShowErrorView();
            }
        }

        private async Task ProcessUpdateResponseAsync(APIResponse<VersionUpdates> aPIResponse)
        {
            // This is an exact string match, so any other message, even with status 200, is
            // treated as update required and pushes UpdateRequiredPage with Data.
            if (aPIResponse.StatusMessage == "App is Up-to-Date")
            {
                await CheckUserDetailsAsync();
            }
            else
            {
                await ShowUpdateView(aPIResponse.Data);
            }
        }

        private async Task CheckUserDetailsAsync()
        {
            try
            {
                // Credentials are stored as JSON under this key, and an empty string is the
                // default when the key is missing.
                var userCred = Preferences.Get("UserCredentials", string.Empty);
                if (string.IsNullOrWhiteSpace(userCred))
                {
                    // Navigate to login page if no credentials
                    await NavigateToLoginPageAsync();
                    return;
                }

                // If deserialization returns null, no navigation happens. Malformed JSON throws
                // and is only reported by the catch below, without showing the error page.
                var userCredentials = JsonConvert.DeserializeObject<CustomerLoginResponseDTO>(userCred);
                if (userCredentials != null)
                {
                    // Tokens are restored before CreateNewDailyStreak so that the call runs with
                    // the saved session.
                    await ValidateAndSetTokensAsync(userCredentials);
                    await _studentService.CreateNewDailyStreak();
                    // An expired saved session was logged out by that call (Session Expired, login
                    // page); the app stays there.
                    if (!Preferences.ContainsKey("UserCredentials")) return;
                    // Recipients registered for this message get the ResetData signal before
                    // HomePage is shown.
                    WeakReferenceMessenger.Default.Send(new SessionMessagingService(MessagingTypes.ResetData.ToString()));
                    await NavigateToPageAsync("HomePage");
                }
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }
        }

        private async Task ValidateAndSetTokensAsync(CustomerLoginResponseDTO userCredentials)
        {
            // Each stored token is removed only if one exists, and is then overwritten with the
            // value from the saved credentials.
            var existingToken = await AuthHelper.GetToken();
            if (!string.IsNullOrEmpty(existingToken))
            {
                await AuthHelper.RemoveToken();
            }
            await AuthHelper.SetToken(userCredentials.AccessToken);

            var existingRefreshToken = await AuthHelper.GetRefreshToken();
            if (!string.IsNullOrEmpty(existingRefreshToken))
            {
                await AuthHelper.RemoveRefreshToken();
            }
            await AuthHelper.SetRefreshToken(userCredentials.RefreshToken);
            // The credentials are also kept on App for app-wide use before ResetCredential is
            // called with them.
            App.UserCredentials = userCredentials;
            await AuthHelper.ResetCredential(userCredentials, true);
        }
        /// <summary>
        /// Goes to HomePage with no connectivity, version or credential checks.
        /// </summary>
        [RelayCommand]
        public async Task CheckAndStartAsync()
        {
            try
            {
                await NavigateToPageAsync("HomePage");
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }
        }

        private async Task NavigateToPageAsync(string pageName)
        {
            // The "//" prefix makes this an absolute Shell route, so "HomePage" becomes
            // "//HomePage" and replaces the current stack instead of pushing onto it.
            await Shell.Current.GoToAsync($"//{pageName}");
        }

        private async Task NavigateToLoginPageAsync()
        {
            await Shell.Current.GoToAsync("//LoginPage");
        }

        private async Task HandleExceptionAsync(Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "LoadingPageVM", "Please try after sometime");
        }

        /// <summary>
        /// The maintenance, update and error views are pushed on top of the loading page, not
        /// routed to. A failure while pushing is only reported.
        /// </summary>
        private async Task ShowMaintenanceView(ServerStatus serverStatus)
        {
            try
            {
                // Load and display the maintenance view
                await Shell.Current.Navigation.PushAsync(new MaintenancePage(serverStatus));
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "LoadingPageVM", "Please try after sometime");
            }
        }

        private async Task ShowUpdateView(VersionUpdates versionUpdates)
        {
            try
            {
                // Load and display the update view
                await Shell.Current.Navigation.PushAsync(new UpdateRequiredPage(versionUpdates));
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "LoadingPageVM", "Please try after sometime");
            }
        }


        /// <summary>
        /// This is the common fallback for failed status codes and for exceptions in each step; the
        /// true argument animates the push.
        /// </summary>
        private async Task ShowErrorView()
        {
            try
            {
                // Load and display the error view
                await Shell.Current.Navigation.PushAsync(new ErrorPage(), true);
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "LoadingPageVM", "Please try after sometime");
            }
        }
        #endregion
    }
}
