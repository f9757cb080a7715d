using LorbeTo.Helpers;
using Microsoft.Maui.Platform;


namespace LorbeTo.Views.ErrorPages;

public partial class NoInternetPage : ContentPage
{
    /// <summary>
    /// Shown when the connection drops. It is closed only by popping itself off the Shell
    /// navigation stack once CommonSettings.CheckInternetAndAlert reports a connection.
    /// </summary>
    public NoInternetPage()
    {
        InitializeComponent();
        ChangeStatusBarColor(Colors.Red);

        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
    }


    void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        CheckInternetAndAlertOrClose();
    }


    void CheckInternetAndAlertOrClose()
    {
        // Connectivity events can arrive off the UI thread, so the status bar and navigation work
        // is marshalled to the main thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var isInternetAvailable = await CommonSettings.CheckInternetAndAlert();

            if (isInternetAvailable)
            {
                // The page closes now, so later connectivity changes no longer reach it.
                Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
                ChangeStatusBarColor(Colors.Green);
                // Holds the green bar for one second before the notice.
                await Task.Delay(1000);
                await CommonSettings.MakeSnackBarNotification("We are back !!!", "OK");

                ChangeStatusBarColor(Colors.Black);
                await Shell.Current.Navigation.PopAsync();
            }
        });
    }


    protected override bool OnBackButtonPressed()
    {
        CheckInternetAndAlertOrClose();
        // Returning true stops the default back navigation, so the page closes only through the
        // connectivity check.
        return true;
    }


    void ChangeStatusBarColor(Color color)
    {
#if ANDROID
        var platformColor = color.ToPlatform();
        Microsoft.Maui.ApplicationModel.Platform.CurrentActivity!.Window!.SetStatusBarColor(platformColor);
#endif
    }


    void Retry_Clicked(object sender, EventArgs e)
    {
        CheckInternetAndAlertOrClose();
    }

}
