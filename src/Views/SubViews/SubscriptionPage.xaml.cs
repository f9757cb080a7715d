using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels.SubViewModels;

namespace LorbeTo.Views.SubViews;

public partial class SubscriptionPage : ContentPage
{
    private readonly SubscriptionPageVM _vm;

    public SubscriptionPage(SubscriptionPageVM vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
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
        SetTab(_vm.AllSubscriptionsPlans, monthly);
        SetBtnText();
    }

    /// <summary>Shared with the renewal page: the tab's flags on every plan card.</summary>
    internal static void SetTab(IEnumerable<SubscriptionResponseDTO> plans, bool monthly)
    {
        foreach (var plan in plans)
        {
            plan.IsMonthlyTab = monthly;
            plan.IsYearlyTab = !monthly;
        }
    }

    private void Plan_Tapped(object sender, TappedEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is not SubscriptionResponseDTO selected) return;
        Select(_vm.AllSubscriptionsPlans, selected);
        _vm.SelectedItem = selected;
        SetBtnText();
    }

    /// <summary>Shared with the renewal page: marks the tapped plan as the only selected one.</summary>
    internal static void Select(IEnumerable<SubscriptionResponseDTO> plans, SubscriptionResponseDTO selected)
    {
        foreach (var plan in plans)
        {
            plan.IsSelected = plan == selected;
        }
    }

    private void SetBtnText()
    {
        if (_vm.SelectedItem == null) return;
        _vm.BtnText = _vm.IsMonthlyTab
            ? _vm.SelectedItem.MonthlySellingPrice + "/month"
            : _vm.SelectedItem.YearlySellingPrice + "/year";
    }

    private async void Continue_Clicked(object sender, EventArgs e) =>
        await Continue(_vm.SelectedItem, _vm.IsMonthlyTab, _vm.IsYearlyTab, nameof(SubscriptionCheckoutPage));

    /// <summary>
    /// Shared with the renewal page: the checkout view models read the plan and the duration from
    /// these App fields.
    /// </summary>
    internal static async Task Continue(SubscriptionResponseDTO selected, bool isMonthly, bool isYearly, string checkoutRoute)
    {
        if (selected == null)
        {
            await CommonSettings.MakeSnackBarNotification("Please select a plan", "OK");
            return;
        }
        App.SelectedSubscriptionPlan = selected;
        App.IsMonthlyPlan = isMonthly;
        App.IsYearlyPlan = isYearly;
        await Shell.Current.GoToAsync(checkoutRoute);
    }
}
