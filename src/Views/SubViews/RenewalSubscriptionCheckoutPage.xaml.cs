/*
 * Code-behind for a renewal checkout page that hands its work to the view model it binds to.
 * Navigation starts loading in the background, and the buttons await view model calls, sending any
 * exception to a shared handler with a fixed message.
 */
using LorbeTo.ViewModels.SubViewModels;

namespace LorbeTo.Views.SubViews;

public partial class RenewalSubscriptionCheckoutPage : ContentPage
{
	private readonly RenewalSubscriptionCheckoutPageVM _vM;

	public RenewalSubscriptionCheckoutPage(RenewalSubscriptionCheckoutPageVM vM)
	{
		InitializeComponent();
		// The same instance is kept in _vM so the handlers call the object the XAML binds to.
		BindingContext = this._vM = vM;
	}

	protected override void OnNavigatedTo(NavigatedToEventArgs args)
	{
		// Not awaited, so Functions may finish after navigation completes, and its exceptions are
		// not caught here.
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
            await Helpers.CommonSettings.HandleExceptionAndShow(ex, "SubscriptionCheckoutPage", "Please try after sometime");
        }
    }

    private async void CouponsApply_Clicked(object sender, EventArgs e)
    {
        try
        {
            var selectedItem = GetSelectedCouponItem(sender);
            // The coupon button toggles: an applied coupon is removed, otherwise this one is
            // applied.
            if (selectedItem.IsApplied)
            {
                await _vM.RemoveCoupon();
            }
            else
            {
                await _vM.ApplyCoupon(selectedItem);
            }

        }
        catch (Exception ex)
        {
            await Helpers.CommonSettings.HandleExceptionAndShow(ex, "SubscriptionCheckoutPage", "Please try after sometime");
        }
    }

    private Models.ResponseModels.CouponResponseDTO GetSelectedCouponItem(object sender)
    {
        var button = sender as BindableObject;
        // Null when the sender isn't bindable or its context isn't a coupon.
        return button?.BindingContext as Models.ResponseModels.CouponResponseDTO;
    }
}
