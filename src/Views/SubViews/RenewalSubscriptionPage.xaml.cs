/*
 * Mirrors SubscriptionPage for renewals, reusing its static SetTab, Select and Continue. It prices
 * the button with the renewal selling prices and goes on to the renewal checkout.
 */
using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels.SubViewModels;

namespace LorbeTo.Views.SubViews;

public partial class RenewalSubscriptionPage : ContentPage
{
    private readonly RenewalSubscriptionPageVM _vm;

    public RenewalSubscriptionPage(RenewalSubscriptionPageVM vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Runs the load off the UI thread each time the page is shown.
        Task.Run(async () => await _vm.Functions());
    }

    private void Monthly_Clicked(object sender, EventArgs e) => SetTab(true);

    private void Yearly_Clicked(object sender, EventArgs e) => SetTab(false);

    /// <summary>
    /// Copies the tab flags to every plan, as the VM's Functions does, so each card shows its
    /// monthly or yearly price.
    /// </summary>
    private void SetTab(bool monthly)
    {
        _vm.IsMonthlyTab = monthly;
        _vm.IsYearlyTab = !monthly;
        SubscriptionPage.SetTab(_vm.AllSubscriptionsPlans, monthly);
        SetBtnText();
    }

    private void Plan_Tapped(object sender, TappedEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is not SubscriptionResponseDTO selected) return;
        SubscriptionPage.Select(_vm.AllSubscriptionsPlans, selected);
        // Stored after Select so SetBtnText reads the new plan.
        _vm.SelectedItem = selected;
        SetBtnText();
    }

    private void SetBtnText()
    {
        if (_vm.SelectedItem == null) return;
        // On the monthly tab a renewal price of 499 gives "499/month". With no selection the text
        // is left unchanged.
        _vm.BtnText = _vm.IsMonthlyTab
            ? _vm.SelectedItem.MonthlyRenewalSellingPrice + "/month"
            : _vm.SelectedItem.YearlyRenewalSellingPrice + "/year";
    }

    /// <summary>
    /// Continue stores the plan and the tab flags on App before opening the checkout, or asks for a
    /// plan when none is selected.
    /// </summary>
    private async void Continue_Clicked(object sender, EventArgs e) =>
        await SubscriptionPage.Continue(_vm.SelectedItem, _vm.IsMonthlyTab, _vm.IsYearlyTab, nameof(RenewalSubscriptionCheckoutPage));
}
