/*
 * Hosts a checkout page in a WebView and watches every navigation it attempts. Callback URLs for
 * order or renewal payment status are cancelled, and their query values are sent to the
 * subscription service. The service's answer decides whether a success or failure page is pushed.
 * UPI and Android intent links are passed to the operating system, and the Instamojo branding link
 * closes the page. A loading overlay covers the WebView for two seconds after each navigation.
 */
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace LorbeTo.Views.SubViews;

public partial class InstaMojoPaymentPage : ContentPage
{
    /// <summary>
    /// Built in the constructor rather than injected, so each page instance owns its own service.
    /// </summary>
    private readonly ISubscriptionService _subscriptionService;
    /// <summary>
    /// Assigned but not read anywhere on this page; the loading state is shown with the overlay
    /// instead.
    /// </summary>
    private readonly ILoadingService _loading;
    public InstaMojoPaymentPage(string paymentUrl, string orderGuid)
    {
        InitializeComponent();
        _subscriptionService = new SubscriptionService();
        _loading = new LoadingService();
        // Assigning a string lets MAUI turn it into a URL source, which starts loading the
        // checkout.
        paymentWebView.Source = paymentUrl;
        paymentWebView.Navigating += async (sender, e) =>
        {
            // The handler runs for every navigation, including ordinary page loads inside the
            // checkout, so each branch below matches by URL prefix.
            string url = e.Url;
            paymentWebView.IsVisible = false;
            overlay.IsVisible = true;
            if (url.StartsWith("https://api.payments.example/api/v1/student/update-order-payment-status"))
            {
                // Cancelling keeps the WebView from loading the callback itself; the page reports
                // the status through the service instead.
                e.Cancel = true; // prevent navigation
                // Parse query params
                var uri = new Uri(url);
                var query = HttpUtility.ParseQueryString(uri.Query);

                // If a parameter is missing, the order id falls back to the GUID passed to the
                // constructor, and the others become empty strings.
                string order_id = query["order_id"] ?? orderGuid;
                string payment_id = query["payment_id"] ?? "";
                string payment_status = query["payment_status"] ?? "";
                string payment_request_id = query["payment_request_id"] ?? "";
                await UpdatePaymentStatusByInstaMojo(order_id, payment_id, payment_status, payment_request_id);
            }
            else if (url.StartsWith("https://api.payments.example/api/v1/student/update-renewal-payment-status"))
            {
                e.Cancel = true; // prevent navigation
                // Parse query params
                var uri = new Uri(url);
                var query = HttpUtility.ParseQueryString(uri.Query);

                string order_id = query["order_id"] ?? orderGuid;
                // A renewal also needs the existing subscription GUID, taken from the query or
                // else from the app-wide value.
                string esub_guid = query["esub_guid"] ?? App.ExistingSubscriptionGuid;
                string payment_id = query["payment_id"] ?? "";
                string payment_status = query["payment_status"] ?? "";
                string payment_request_id = query["payment_request_id"] ?? "";
                await UpdateRenewalPaymentStatusByInstaMojo(order_id, esub_guid, payment_id, payment_status, payment_request_id);
            }
            else if (url.StartsWith("https://www.instamojo.com/?utm_source=www.instamojo.com&utm_campaign=powered_by_instamojo&utm_medium=payment_form"))
            {
                e.Cancel = true; // prevent navigation

                // Tapping the branding link ends checkout and returns to the previous page without
                // reporting any status.
                await Shell.Current.Navigation.PopAsync();
            }
            else if (url.StartsWith("upi://"))
            {
                e.Cancel = true; // Prevent WebView from trying to open the URL itself
                // The OS picks an installed UPI app to handle the link.
                await Launcher.OpenAsync(url);
            }
            else if (url.StartsWith("intent://pay"))
            {
                e.Cancel = true; // Prevent WebView from trying to open the URL itself

                try
                {
                    // Some gateways send Android intent URLs that a WebView cannot open, so they
                    // are rewritten to the upi scheme first.
                    var upiUrl = ConvertIntentToUpiUrl(url);
                    if (!string.IsNullOrWhiteSpace(upiUrl))
                    {
                        await Launcher.OpenAsync(upiUrl);
                    }
                    else
                    {
                        await CommonSettings.ShowAlert("Unable to parse UPI URL from intent.", "Error", "OK");
                    }
                }
                catch (Exception ex)
                {
                    await CommonSettings.ShowAlert(ex.Message, "Error", "OK");
                }
            }
            // This line runs after every branch, including cancelled and unmatched navigations, so
            // the overlay stays up for two seconds each time.
            await Task.Delay(2000);
            paymentWebView.IsVisible = true;
            overlay.IsVisible = false;
        };
    }
    private string ConvertIntentToUpiUrl(string intentUrl)
    {
        int startIndex = intentUrl.IndexOf("intent://");
        int endIndex = intentUrl.IndexOf("#Intent");

        if (startIndex != -1 && endIndex != -1 && endIndex > startIndex)
        {
            string upiPart = intentUrl.Substring(startIndex + "intent://".Length, endIndex - ("intent://".Length));
            return "upi://" + upiPart;
        }

        // A null result makes the caller show an alert instead of launching anything.
        return null;
    }

    private async Task UpdatePaymentStatusByInstaMojo(string order_id, string payment_id, string payment_status, string payment_request_id)
    {
        try
        {
            var apiRes = await _subscriptionService.UpdateOrderPaymentStatusByInstaMojo(order_id, payment_id, payment_status, payment_request_id);
            // Both a failed call and a null result fall to the failure page below.
            if (apiRes.IsSuccess && apiRes.Result != null)
            {
                // Navigation after the await is marshalled back to the UI thread.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The status is compared with "success" ignoring case. Success clears the
                    // stack to the root, so the back button cannot return to checkout.
                    if (apiRes.Result.PaymentStatus.Equals("success", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // FOR SUCCESS PAGE NAV no need to pop delay not required
                        await Shell.Current.Navigation.PopToRootAsync();
                        await Shell.Current.Navigation.PushAsync(new PaymentSuccessPage());
                    }
                    else
                    {
                        // On failure only this page is popped, so the failure page sits above the
                        // page that opened checkout.
                        await Shell.Current.Navigation.PopAsync(true);
                        await Shell.Current.Navigation.PushAsync(new PaymentFailedPage());
                    }

                });
            }
            else
            {
                await Shell.Current.Navigation.PopAsync(true);
                await Shell.Current.Navigation.PushAsync(new PaymentFailedPage());
            }
        }
        catch (Exception ex)
        {
            // Errors are reported under the "CourseAvailPage" label, and the user stays on this
            // page.
            await CommonSettings.HandleExceptionAndShow(ex, "CourseAvailPage", "Please try after sometime");
        }

    }
    private async Task UpdateRenewalPaymentStatusByInstaMojo(string order_id, string esub_guid, string payment_id, string payment_status, string payment_request_id)
    {
        try
        {
            // This follows the same flow as order payments, but with the extra subscription GUID
            // and the renewal endpoint.
            var apiRes = await _subscriptionService.UpdateRenewalOrderPaymentStatusByInstaMojo(order_id, esub_guid, payment_id, payment_status, payment_request_id);
            if (apiRes.IsSuccess && apiRes.Result != null)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Success and failure navigate the same way as for a new order.
                    if (apiRes.Result.PaymentStatus.Equals("success", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // FOR SUCCESS PAGE NAV no need to pop delay not required
                        await Shell.Current.Navigation.PopToRootAsync();
                        await Shell.Current.Navigation.PushAsync(new PaymentSuccessPage());
                    }
                    else
                    {
                        await Shell.Current.Navigation.PopAsync(true);
                        await Shell.Current.Navigation.PushAsync(new PaymentFailedPage());
                    }

                });
            }
            else
            {
                await Shell.Current.Navigation.PopAsync(true);
                await Shell.Current.Navigation.PushAsync(new PaymentFailedPage());
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "CourseAvailPage", "Please try after sometime");
        }

    }
}
