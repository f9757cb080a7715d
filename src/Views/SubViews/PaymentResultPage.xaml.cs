/*
 * Confirms a payment when the payment provider returns to the app. The constructor starts
 * UpdateStatus, which reads payment_id, order_id and signature from the return URI's query and
 * packs them with the order GUID into an OrderStatusChangeRequest. UpdatePaymentStatus then sends
 * that request to the subscription service. A "Success" status pops to the root page and shows an
 * alert; any other status, a failed response or an exception shows a message and leaves the page
 * open. While the check runs, the Shell navigation handler cancels back navigation, and the flag
 * set in UpdateStatus's finally block lifts that block.
 */
using LorbeTo.Helpers;
using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services;
using LorbeTo.Services.IServices;
using LorbeTo.ViewModels;
using System.Text.Json;
using System.Xml.Serialization;
using System.Web;

namespace LorbeTo.Views.SubViews;

public partial class PaymentResultPage : ContentPage
{
    
    private readonly ISubscriptionService _subscriptionService;
    // Set once the status check has ended, whatever its outcome; back is blocked only until then.
    private bool _statusChecked;
    public PaymentResultPage(string orderGuid,Uri uri)
    {
        InitializeComponent();
        _subscriptionService = new SubscriptionService();
        // The call is not awaited, so the constructor returns while the check is still running;
        // UpdateStatus catches its own exceptions.
        UpdateStatus(orderGuid, uri);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Shell.Current is shared by all pages, so the handler is attached only while this page is
        // shown and removed again in OnDisappearing.
        Shell.Current.Navigating += OnShellNavigating;
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        Shell.Current.Navigating -= OnShellNavigating;
    }
    private void OnShellNavigating(object sender, ShellNavigatingEventArgs e)
    {
        // Only Pop is cancelled, and only while the status is being checked; other navigation,
        // such as PopToRootAsync after success, still goes through.
        if (e.Source == ShellNavigationSource.Pop && !_statusChecked)
        {
            e.Cancel();
            // The alert is queued rather than awaited, so the handler returns at once with the
            // navigation already cancelled.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.DisplayAlert("Message", "Please wait until your transaction is complete.", "Ok");
            });
        }
    }

    async Task UpdateStatus(string orderGuid, Uri uri)
    {
        try
        {
            // Keys missing from the query come back as null and are sent as they are; for example,
            // ?payment_id=a&order_id=b&signature=c fills all three fields.
            var queryDictionary = HttpUtility.ParseQueryString(uri.Query);
            var paymentId = queryDictionary["payment_id"];
            var orderId = queryDictionary["order_id"];
            var signature = queryDictionary["signature"];
            var requestModel = new OrderStatusChangeRequest();
            requestModel.OrderGuid = orderGuid;
            requestModel.razorpay_order_id = orderId;
            requestModel.razorpay_signature = signature;
            requestModel.razorpay_payment_id = paymentId;
            await UpdatePaymentStatus(requestModel);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "PaymentResultPage", "Please try after sometime");
        }
        finally
        {
            _statusChecked = true;
        }
    }
    public async Task UpdatePaymentStatus(OrderStatusChangeRequest requestDTO)
    {
        try
        {
            var response = await _subscriptionService.UpdateOrderPaymentStatus(requestDTO);
            if (!response.IsSuccess)
            {
                // Returns without changing navigation; the finally block in UpdateStatus still
                // lifts the back block.
                await CommonSettings.HandleStatusAndShow(response.ResponseCode, response.Message, "PaymentResultPage", "Please try after sometime");
                return;
            }
            if (response.Result.PaymentStatus == "Success")
            {
                // The page leaves the stack before the success alert is awaited.
                await Shell.Current.Navigation.PopToRootAsync();
                await CommonSettings.ShowAlert("Your payment has been processed successfully. Thank you for your transaction!", "Payment Successful!", "Ok");
            }
            else
            {
                // On failure the page stays open, and back leaves it.
                await CommonSettings.ShowAlert("Your Payment Was Failed", "Payment Issue", "Ok");
            }
            
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "PaymentResultPage", "Please try after sometime");
        }
    }
}
