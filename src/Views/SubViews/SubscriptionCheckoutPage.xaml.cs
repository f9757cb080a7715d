/*
 * Checkout page that binds its view model, starts the view model's loading in the background on
 * navigation, and passes payment and coupon taps to the view model, showing any failure through
 * the shared error handler.
 */
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels.SubViewModels;

namespace LorbeTo.Views.SubViews;

public partial class SubscriptionCheckoutPage : ContentPage
{
	private readonly SubscriptionCheckoutPageVM _vM;
	public SubscriptionCheckoutPage(SubscriptionCheckoutPageVM vM)
	{
        InitializeComponent();
        BindingContext = _vM = vM;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        // Functions runs on a thread-pool task that is not awaited, so navigation completes before
        // loading does.
        Task.Run(async () =>
        {
            await _vM.Functions();
        });
    }

    private async void ConfirmPayment_Clicked(object sender, EventArgs e)
    {
        try
        {
            await _vM.ConfirmPayment();
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "SubscriptionCheckoutPage", "Please try after sometime");
        }
    }

    private async void CouponsApply_Clicked(object sender, EventArgs e)
    {
        try
        {
            var selectedCoupon = GetSelectedCouponItem(sender);
            // One button toggles the coupon: an applied coupon is removed, any other is applied.
            if (selectedCoupon.IsApplied)
                await _vM.RemoveCoupon();
            else
                await _vM.ApplyCoupon(selectedCoupon);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "SubscriptionCheckoutPage", "Please try after sometime");
        }
    }

    /// <summary>
    /// Returns null when the sender is not bindable or its binding context is not a coupon.
    /// </summary>
    CouponResponseDTO GetSelectedCouponItem(object sender) => (sender as BindableObject)?.BindingContext as CouponResponseDTO;
}
