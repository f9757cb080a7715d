/*
 * Loads the subscription plans shown on the subscription page. Functions resets the tabs to
 * monthly, fetches every plan, and on the main thread rebuilds AllSubscriptionsPlans without the
 * "Free" plan. It marks the plan matching App.ClickedSubscriptionPlan as selected, then sets
 * SelectedItem and the BtnText price label from that plan. A failed or empty response shows a
 * snackbar, exceptions go to the common handler, and IsLoading is cleared in finally.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Services.IServices;
using LorbeTo.Services.CIServices;
using LorbeTo.Models.ResponseModels.CommonModels;

namespace LorbeTo.ViewModels.SubViewModels
{
    public partial class SubscriptionPageVM : ObservableObject
    {
        private readonly ISubscriptionService _subscriptionService;
        private readonly ILoadingService _loadingService;

        [ObservableProperty]
        private bool _isLoading;

        [ObservableProperty]
        private bool _isMonthlyTab;

        [ObservableProperty]
        private bool _isYearlyTab;

        [ObservableProperty]
        private string _btnText;
        [ObservableProperty]
        private SubscriptionResponseDTO _selectedItem;

        /// <summary>
        /// The collection is cleared and refilled in place, never reassigned, so bound views
        /// receive Clear and Add notifications.
        /// </summary>
        public ObservableCollection<SubscriptionResponseDTO> AllSubscriptionsPlans { get; private set; } = new ObservableCollection<SubscriptionResponseDTO>();
        public SubscriptionPageVM(ISubscriptionService subscriptionService, ILoadingService loadingService, IStudentService studentService)
        {
            _subscriptionService = subscriptionService;
            _loadingService = loadingService;
        }
        [RelayCommand]
        public async Task Functions()
        {
            try
            {
                IsLoading = true;
                // Each call starts on the monthly tab, and these values are copied into every plan
                // below.
                IsMonthlyTab = true;
                IsYearlyTab = false;
                var plansResponse = await _subscriptionService.GetAllSubscriptionPlans();
                if (plansResponse.IsSuccess && plansResponse.Result != null)
                {
                    // The bound collection and properties are changed on the main thread.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        if (AllSubscriptionsPlans.Any())
                        {
                            AllSubscriptionsPlans.Clear();
                        }
                        foreach (var plan in plansResponse.Result)
                        {
                            // This is an exact, case-sensitive match, so only a keyword of exactly
                            // "Free" is excluded.
                            if (plan.SubKeyWord != "Free")
                            {
                                // When no plan was clicked beforehand, each plan keeps the
                                // IsSelected value returned by the service.
                                if (!string.IsNullOrEmpty(App.ClickedSubscriptionPlan))
                                {
                                    plan.IsSelected = plan.SubKeyWord == App.ClickedSubscriptionPlan;
                                }
                                plan.IsMonthlyTab = IsMonthlyTab;
                                plan.IsYearlyTab = IsYearlyTab;
                                AllSubscriptionsPlans.Add(plan);
                            }
                        }
                        if (AllSubscriptionsPlans.Any())
                        {
                            // Picks the first selected plan, or null if none is selected. When the
                            // filtered list is empty, SelectedItem is not reassigned.
                            SelectedItem = AllSubscriptionsPlans.FirstOrDefault(x => x.IsSelected);
                        }
                        if (SelectedItem != null)
                        {
                            // A monthly price of 199, for example, gives the label "199/month".
                            BtnText = IsMonthlyTab ? SelectedItem.MonthlySellingPrice + "/month" : SelectedItem.YearlySellingPrice + "/year";
                        }
                    });
                }
                else await CommonSettings.MakeSnackBarNotification("Please try after sometime", "OK");
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "SubscriptionPageVM", "Please try after sometime");
            }
            finally
            {
                // In finally, so the loading flag also clears after a failed request or an
                // exception.
                IsLoading = false;
            }
        }
    }
}
