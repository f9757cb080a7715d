using LorbeTo.Helpers;
using LorbeTo.Models.RequestModels;
using LorbeTo.Services.Implementations;
using LorbeTo.Services.Interface;
using LorbeTo.ViewModels.SubViewModels;

namespace LorbeTo.Views.SubViews;

public partial class SubscriptionCheckoutPage : ContentPage
{
    public SubscriptionCheckoutPage()
    {
        InitializeComponent();
        ApplyBindings();
    }

    /// <summary>
    /// Bindings are set in code with no Source, so each path resolves against the page's
    /// BindingContext; it must be a SubscriptionCheckoutPageVM or the nameof paths silently bind to
    /// nothing.
    /// </summary>
    private void ApplyBindings()
    {
        loadingRefreshText.SetBinding(IsVisibleProperty, nameof(SubscriptionCheckoutPageVM.IsLoading));
        totalRefreshText.SetBinding(Label.TextProperty, nameof(SubscriptionCheckoutPageVM.TotalOffandDiscountAmount));

        // Dotted paths track SelectedItem itself, so replacing the selected plan on the view model
        // refreshes these labels without rebinding.
        subscriptionTitleLabel.SetBinding(Label.TextProperty, "SelectedItem.SubscriptionTitle");

        // Monthly and yearly layouts are driven by separate flags; if both are true both prices
        // show, if both are false neither does.
        monthlyPlanLayout.SetBinding(IsVisibleProperty, nameof(SubscriptionCheckoutPageVM.IsMonthlyPlan));
        monthlyPriceLabel.SetBinding(Label.TextProperty, "SelectedItem.MonthlySellingPrice");

        yearlyPlanLayout.SetBinding(IsVisibleProperty, nameof(SubscriptionCheckoutPageVM.IsYearlyPlan));
        yearlyPriceLabel.SetBinding(Label.TextProperty, "SelectedItem.YearlySellingPrice");

        offerHintsRefreshText.SetBinding(IsVisibleProperty, nameof(SubscriptionCheckoutPageVM.IsCouponAvailable));
        couponCodesView.SetBinding(ItemsView.ItemsSourceProperty, nameof(SubscriptionCheckoutPageVM.AllCouponCodes));

        actualSubTotalLabel.SetBinding(Label.TextProperty, nameof(SubscriptionCheckoutPageVM.ActualSubTotal));
        sellingSubTotalLabel.SetBinding(Label.TextProperty, nameof(SubscriptionCheckoutPageVM.SellingSubTotal));
        totalDiscountLabel.SetBinding(Label.TextProperty, nameof(SubscriptionCheckoutPageVM.TotalDiscount));

        couponDiscountLayout.SetBinding(IsVisibleProperty, nameof(SubscriptionCheckoutPageVM.IsCouponApplied));
        couponDiscountLabel.SetBinding(Label.TextProperty, nameof(SubscriptionCheckoutPageVM.CouponDiscountAmount));

        grandTotalLabel.SetBinding(Label.TextProperty, nameof(SubscriptionCheckoutPageVM.GrandTotalAmount));

        // The same IsLoading flag drives three indicators, so they always appear and hide
        // together.
        checkoutBtnLoadingText.SetBinding(IsVisibleProperty, nameof(SubscriptionCheckoutPageVM.IsLoading));
        subBadgeLoadingText.SetBinding(IsVisibleProperty, nameof(SubscriptionCheckoutPageVM.IsLoading));
    }
}
