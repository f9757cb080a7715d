/*
 * Loads the subscription plans for the renewal page and exposes them for binding. The Functions
 * command fetches every plan from the subscription service and drops the one keyed "Free". It
 * marks as selected the plan matching App.ClickedSubscriptionPlan and fills AllSubscriptionsPlans
 * on the main thread. It then picks the selected plan and builds the button price text from it.
 * IsLoading covers the whole call, and a failed response or an exception shows a message instead.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DevExpress.Maui.Core;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Resources.Languages;
using LorbeTo.Services;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;

namespace LorbeTo.ViewModels.SubViewModels;

public partial class RenewalSubscriptionPageVM : ObservableObject
{
    private readonly ISubscriptionService _subscriptionService;
    private readonly ILoadingService _loadingService;
    [ObservableProperty]
    bool _isLoading;

    [ObservableProperty]
    bool _isMonthlyTab;

    [ObservableProperty]
    bool _isYearlyTab;

    [ObservableProperty]
    string btnText;

    [ObservableProperty]
    SubscriptionResponseDTO selectedItem;

    /// <summary>
    /// The collection is cleared and refilled rather than replaced, so bindings to this instance
    /// keep working.
    /// </summary>
    public ObservableCollection<SubscriptionResponseDTO> AllSubscriptionsPlans { get; private set; } = new ObservableCollection<SubscriptionResponseDTO>();


    public RenewalSubscriptionPageVM(ISubscriptionService subscriptionService,ILoadingService loadingService, IStudentService studentService)
    {
        _subscriptionService = subscriptionService;
        _loadingService = loadingService;
    }


    [RelayCommand]
    public async Task Functions()
    {
        ResponseDTO<List<SubscriptionResponseDTO>> plansResponse;
        try
        {
            IsLoading = true;
            // Each call resets to the monthly tab, so the price text below takes the "/month" form
            // here.
            IsMonthlyTab = true;
            IsYearlyTab = false;
            plansResponse = await _subscriptionService.GetAllSubscriptionPlans();
            if (plansResponse.IsSuccess && plansResponse.Result != null)
            {
                // Bound collection changes run on the main thread.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    if (AllSubscriptionsPlans.Any())
                    {
                        AllSubscriptionsPlans.Clear();
                    }
                    foreach (var item in plansResponse.Result)
                    {
                        if(item.SubKeyWord != "Free")
                        {
                            // With no clicked plan, each item keeps the IsSelected value the
                            // service returned.
                            if (!string.IsNullOrEmpty(App.ClickedSubscriptionPlan))
                            {
                                item.IsSelected = item.SubKeyWord == App.ClickedSubscriptionPlan;
                            }
                            // Each plan copies the page's tab flags so its template can show the
                            // matching price.
                            item.IsMonthlyTab = this.IsMonthlyTab;
                            item.IsYearlyTab = this.IsYearlyTab;
                            AllSubscriptionsPlans.Add(item);
                        }
                    }
                    if (AllSubscriptionsPlans.Any())
                    {
                        // Null when no plan is selected; BtnText then keeps its earlier value. A
                        // selected plan with monthly price 499 gives "499/month".
                        SelectedItem = AllSubscriptionsPlans.FirstOrDefault(x => x.IsSelected == true);
                    }

                    if (SelectedItem != null)
                    {
                        BtnText = IsMonthlyTab
                            ? SelectedItem.MonthlyRenewalSellingPrice + "/month"
                            : SelectedItem.YearlyRenewalSellingPrice + "/year";
                    }
                    return;
                });
                // Leaves after success, skipping the error snackbar; finally still clears
                // IsLoading.
                return;
            }

            //else error
            await CommonSettings.MakeSnackBarNotification("Please try after sometime", "OK");
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "SubscriptionPageVM", "Please try after sometime");
        }
        finally
        {
            IsLoading = false;
        }
    }
}
