/*
 * Code-behind for a profile screen. The constructor binds the injected view model and calls its
 * Functions method once. Each tap handler then does one action: logout after confirmation, Shell
 * navigation, opening a policy web page built from CommonSettings.WebHostUrl, launching WhatsApp
 * with the view model's AdminWhatsApp number, or copying ReferalCode to the clipboard. The
 * handlers are async void, so each wraps its work in try/catch and reports failures through
 * CommonSettings.HandleExceptionAndShow, because no caller exists to observe an exception.
 */
using LorbeTo.Helpers;
using LorbeTo.ViewModels.MainViewModels;
using LorbeTo.Views.CustomControls;
using Microsoft.Maui.ApplicationModel;
using System;

namespace LorbeTo.Views.MainViews;

public partial class ProfilePage : ContentPage
{
    private readonly ProfilePageVM _vM;

    public ProfilePage(ProfilePageVM vM)
    {
        InitializeComponent();
        // The same instance serves XAML bindings and the handlers below, so both read the same
        // AdminWhatsApp and ReferalCode values.
        BindingContext = _vM = vM;
        // Runs once per page instance, after the binding context is set, not each time the page
        // appears.
        _vM.Functions();
    }

    private async void LogoutTapped(object sender, TappedEventArgs e)
    {
        try
        {
            var Confirm = await CommonSettings.ShowOptions("Are you sure want to logout?", "Yes", "No", "Info");
            // A false result, the "No" choice, returns without logging out.
            if (!Confirm) { return; }
            await CommonSettings.Logout();
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "ProfilePage", "Please try after sometime");
        }
    }

     private async void NotificationTapped(object sender, TappedEventArgs e)
    {
        try
        {
            // The "//" prefix makes this an absolute Shell route, so it switches to that route
            // instead of pushing onto the current stack.
            await Shell.Current.GoToAsync("//NotificationPage", true);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "ProfilePage", "Please try after sometime");
        }
    }
    private async void MySubscriptionTapped(object sender, TappedEventArgs e)
    {
        try
        {
            // Disabling the control blocks repeated taps from starting duplicate navigations. The
            // finally block re-enables it even when navigation throws.
            mysubscriptionaction.IsEnabled = false;
            await Shell.Current.GoToAsync("MySubscriptionPage", true);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "ProfilePage", "Please try after sometime");

        }
        finally
        {
            mysubscriptionaction.IsEnabled = true;
        }
    }
    private async void EditProfileTapped(object sender, TappedEventArgs e)
    {
        try
        {
            // Uses the same disable-and-restore guard as MySubscriptionTapped.
            editprofileaction.IsEnabled = false;
            await Shell.Current.GoToAsync("EditProfileDetailsPage", true);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "ProfilePage", "Please try after sometime");

        }
        finally
        {
            editprofileaction.IsEnabled = true;
        }
    }
    private async void TermsandConditionsTapped(object sender, TappedEventArgs e)
    {
        try
        {
            // WebHostUrl is joined directly to the page name, so it must end with a slash for the
            // name to become its own path segment.
            await Shell.Current.Navigation.PushAsync(new CommonWebViews($"{CommonSettings.WebHostUrl}term-condition.aspx?IsMobile=true"));

        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "ProfilePage", "Please try after sometime");
        }
    }

    private async void PrivacyPolicyTapped(object sender, TappedEventArgs e)
    {
        try
        {

            await Shell.Current.Navigation.PushAsync(new CommonWebViews($"{CommonSettings.WebHostUrl}privacy-policy.aspx?IsMobile=true"));
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "ProfilePage", "Please try after sometime");
        }
    }

    private async void RefundPolicyTapped(object sender, TappedEventArgs e)
    {
        try
        {

            await Shell.Current.Navigation.PushAsync(new CommonWebViews($"{CommonSettings.WebHostUrl}refund-policy.aspx?IsMobile=true"));
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "ProfilePage", "Please try after sometime");
        }
    }

    private async void WhatsappTapped(object sender, TappedEventArgs e)
    {
        try
        {
            // Strips formatting so the phone parameter holds digits only, for example "+1
            // 555-0100" becomes "15550100". A null number yields an empty string.
            string number = _vM.AdminWhatsApp?.Replace("+", "")?.Replace(" ", "")?.Replace("-", "") ?? "";
            string message = "";

            // WhatsApp URI
            string uri = $"whatsapp://send?phone={number}&text={message}";

            // Launch WhatsApp
            if (await Launcher.Default.CanOpenAsync(uri))
            {
                await Launcher.Default.OpenAsync(uri);
            }
            else
            {
                // Shown when no installed app handles the whatsapp scheme.
                await Application.Current.MainPage.DisplayAlert("Alert", "WhatsApp is not installed or cannot be opened.", "OK");
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "ProfilePage", "Please try after sometime");
        }
    }

    private async void ReferalTapped(object sender, TappedEventArgs e)
    {
        try
        {
            // A null code copies an empty string. The snackbar appears only after the copy
            // succeeds.
            await Clipboard.Default.SetTextAsync(_vM.ReferalCode ?? string.Empty);
            await CommonSettings.MakeSnackBarNotification("Code has been copied to clipboard!", "OK");
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "ProfilePage", "Please try after sometime");
        }
    }
}
