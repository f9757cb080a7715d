/*
 * Drives the checkout screen for renewing a subscription, from loading the chosen plan through
 * coupons to starting payment. Functions reads the plan and the monthly/yearly choice from
 * App-level static state, works out the plan discount and the starting grand total, then loads
 * coupons. ApplyCoupon and RemoveCoupon adjust GrandTotalAmount and TotalOffandDiscountAmount in
 * step, using CouponDiscountAmount as the record of what was taken off. ConfirmPayment sends the
 * plan, coupon and duration to the subscription service and opens the payment page on success.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.ApplicationModel;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Models.ResponseModels;
using System.Collections.ObjectModel;
using DevExpress.Maui.Mvvm;
using LorbeTo.Models.RequestModels;
using LorbeTo.Views.SubViews;
using LorbeTo.Helpers;

namespace LorbeTo.ViewModels.SubViewModels
{
    public partial class RenewalSubscriptionCheckoutPageVM : ObservableObject
    {

        [ObservableProperty]
        private SubscriptionResponseDTO _selectedItem;

        [ObservableProperty]
        private bool isLoading;


        /// <summary>
        /// Copied from App.IsMonthlyPlan in Functions; it picks which renewal prices are used and
        /// sets DurationType in ConfirmPayment.
        /// </summary>
        [ObservableProperty]
        private bool isMonthlyPlan = false;

        [ObservableProperty]
        private bool isYearlyPlan = false;



        public ObservableCollection<CouponResponseDTO> AllCouponCodes { get; private set; } = new();

        /// <summary>
        /// Kept as the opposite of IsCouponNotAvailable; both are set together in BindCoupons.
        /// </summary>
        [ObservableProperty]
        private bool isCouponAvailable;

        [ObservableProperty]
        private bool isCouponNotAvailable;

        [ObservableProperty]
        private bool isCouponApplied;

        [ObservableProperty]
        private CouponResponseDTO _appliedCoupon;

        /// <summary>
        /// Holds exactly the amount subtracted from GrandTotalAmount by the current coupon, so
        /// RemoveCoupon can add it back; 0 when no coupon is applied.
        /// </summary>
        [ObservableProperty]
        private decimal couponDiscountAmount = 0;


        [ObservableProperty]
        private string _actualSubTotal;
        [ObservableProperty]
        private string _sellingSubTotal;
        [ObservableProperty]
        private decimal _totalDiscount;


        /// <summary>
        /// Plan discount plus any coupon discount; starts equal to TotalDiscount in Functions.
        /// </summary>
        [ObservableProperty]
        private decimal _totalOffandDiscountAmount;

        [ObservableProperty]
        private decimal _grandTotalAmount;

        private readonly ISubscriptionService _subscriptionService;
        private readonly IStudentService _studentService;
        private readonly ILoadingService _loading;

        public RenewalSubscriptionCheckoutPageVM(ISubscriptionService subscriptionService, ILoadingService loadingService, IStudentService studentService)
        {
            _subscriptionService = subscriptionService;
            _studentService = studentService;
            _loading = loadingService;
        }

        [RelayCommand]
        public async Task Functions()
        {
            try
            {
                IsLoading = true;
                // The plan flags must be set before the prices below, since the ternaries choose
                // renewal prices by IsMonthlyPlan.
                IsMonthlyPlan = App.IsMonthlyPlan;
                IsYearlyPlan = App.IsYearlyPlan;

                SelectedItem = App.SelectedSubscriptionPlan;

                SellingSubTotal = IsMonthlyPlan ? SelectedItem.MonthlyRenewalSellingPrice : SelectedItem.YearlyRenewalSellingPrice;
                ActualSubTotal = IsMonthlyPlan ? SelectedItem.MonthlyRenewalActualPrice : SelectedItem.YearlyRenewalActualPrice;
                // Prices arrive as strings and are parsed as whole numbers; a non-integer string
                // throws and ends up in the catch below. Example: actual "1200" and selling "999"
                // give a discount of 201.
                TotalDiscount = Convert.ToInt32(ActualSubTotal) - Convert.ToInt32(SellingSubTotal);

                #region Coupons Calculation
                TotalOffandDiscountAmount = TotalDiscount;
                // The grand total starts at the selling price, 999 in the example above, before
                // any coupon.
                GrandTotalAmount= Convert.ToInt32(SellingSubTotal);

                await BindCoupons();
                #endregion
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, nameof(SubscriptionPageVM), "Please try after sometime");
            }
            finally
            {
                IsLoading = false;
            }
        }

        public async Task BindCoupons()
        {
            try
            {
                // Clears any applied-coupon state so a reload starts with no coupon marked as
                // applied.
                IsCouponApplied = false;
                AppliedCoupon = null;
                CouponDiscountAmount = 0;

                var couponsResponse = await _subscriptionService.GetAllAvailableCoupons();
                if (couponsResponse.IsSuccess && couponsResponse.Result != null)
                {
                    // Ensure UI updates happen on the main thread
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // The collection is cleared and refilled in place, not replaced, because
                        // its setter is private.
                        if (AllCouponCodes.Any())
                        {
                            AllCouponCodes.Clear();
                        }

                        foreach (var c in couponsResponse.Result)
                        {
                            AllCouponCodes.Add(c);
                        }

                        // An empty successful result counts as no coupons available.
                        IsCouponNotAvailable = !AllCouponCodes.Any();
                        IsCouponAvailable = !IsCouponNotAvailable;
                    });
                }
                else
                {
                    IsCouponNotAvailable = true;
                    IsCouponAvailable = !IsCouponNotAvailable;
                }
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
            }
        }

        public async Task ApplyCoupon(CouponResponseDTO selected)
        {
            try
            {
                // Taking off the previous coupon first restores its amount, so the new discount is
                // worked out on the total without it.
                if (IsCouponApplied)
                {
                    await RemoveCoupon();
                }

                IsCouponApplied = true;

                if (selected?.CType?.Trim() == "Percentage")
                {
                    // The percentage applies to the current grand total. Example: 999 with a
                    // CValue of 10 gives 99.9 off, leaving 899.1.
                    CouponDiscountAmount = GrandTotalAmount * Convert.ToDecimal(selected.CValue) / 100M;
                    TotalOffandDiscountAmount += CouponDiscountAmount;
                    GrandTotalAmount -= CouponDiscountAmount;
                }
                else if (selected?.CType?.Trim() == "Value")
                {
                    // A fixed-value coupon is subtracted as given, up to the grand total, so a
                    // larger value brings the total to 0, not below.
                    CouponDiscountAmount = Math.Min(Convert.ToDecimal(selected.CValue), GrandTotalAmount);
                    TotalOffandDiscountAmount += CouponDiscountAmount;
                    GrandTotalAmount -= CouponDiscountAmount;
                }

                // Unmarks every coupon so that after the next line only the selected one is
                // flagged.
                AllCouponCodes.ForEach(o => o.IsApplied = false);

                selected.IsApplied = true; //Set a flag whether that coupon is applied or not

                AppliedCoupon = selected;
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
            }
        }

        public async Task RemoveCoupon()
        {
            try
            {
                // Does nothing when no coupon is applied, so ApplyCoupon can call it freely.
                if (IsCouponApplied)
                {
                    IsCouponApplied = false;


                    // Reverses ApplyCoupon using the stored amount. Example: 899.1 plus 99.9
                    // brings the total back to 999.
                    TotalOffandDiscountAmount -= CouponDiscountAmount;
                    GrandTotalAmount += CouponDiscountAmount;
                    CouponDiscountAmount = 0;


                    AllCouponCodes.ForEach(o => o.IsApplied = false);

                    //Reset appliedCoupons
                    AppliedCoupon = null;
                }
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
            }
        }


        public async Task ConfirmPayment()
        {
            try
            {
                // Without a plan there is nothing to renew, so a message is shown and no request
                // is sent.
                if (SelectedItem == null)
                {
                    await CommonSettings.HandleExceptionAndShow(new Exception("Please select a plan"), nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
                    return;
                }

                // CouponId is 0 when no coupon is applied, and DurationType is empty if neither
                // plan flag is set.
                RenewalSubscriptionRequestDTO request = new()
                {
                    CouponId = AppliedCoupon?.Id ?? 0,
                    SubscriptionGuid = SelectedItem.SubscriptionGuid,
                    ExistingSubscriptionGuid = App.ExistingSubscriptionGuid,
                    DurationType = IsMonthlyPlan ? "Monthly" : (IsYearlyPlan ? "Yearly" : ""),
                };

                var result = await _subscriptionService.CreateRenewalOrderAndInstaMojoPaymentRequest(request);

                // A null result returns without any message to the user.
                if (result == null)
                {
                    return;
                }

                if (result.IsSuccess && result.Result != null)
                {
                    InstaMojoOrderResponse instaMojoResponse = result.Result;

                    // The payment page gets the long URL and the order guid from the service
                    // response.
                    await Shell.Current.Navigation.PushAsync(new InstaMojoPaymentPage(instaMojoResponse.longurl, instaMojoResponse.orderGuid));
                }

                else
                {
                    // An unsuccessful response is shown through the same handler, with the service
                    // message wrapped in an exception.
                    await CommonSettings.HandleExceptionAndShow(new Exception(result.Message), nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
                }
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
            }
        }
    }
}
