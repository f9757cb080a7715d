/*
 * Checkout view model for a subscription. Functions reads the plan and billing period chosen
 * earlier from static App values, works out the subtotal, discount and grand total from the plan's
 * price strings, then loads the coupons. ApplyCoupon and RemoveCoupon move the same
 * CouponDiscountAmount in and out of TotalOffandDiscountAmount and GrandTotalAmount, so removing a
 * coupon restores the totals it changed. ConfirmPayment sends the coupon id, plan guid and
 * duration, and on success opens the payment page with the returned URL and order guid. Each
 * method catches its own exceptions and shows them through CommonSettings instead of passing them
 * to the caller.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DevExpress.Maui.Mvvm;
using LorbeTo.Helpers;
using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using LorbeTo.Views.SubViews;

namespace LorbeTo.ViewModels.SubViewModels;

public partial class SubscriptionCheckoutPageVM : ObservableObject
{
    private readonly ISubscriptionService _subscriptionService;
    private readonly IStudentService _studentService;
    private readonly ILoadingService _loading;


    #region Properties


    /// <summary>
    /// Copied from App.SelectedSubscriptionPlan in Functions, and ConfirmPayment stops with a
    /// message while it is null.
    /// </summary>
    [ObservableProperty] private SubscriptionResponseDTO? _selectedItem;

    [ObservableProperty] private bool _isLoading;

    /// <summary>
    /// Set from App in Functions, and IsMonthlyPlan wins when choosing prices: if it is false, the
    /// yearly prices are used even when IsYearlyPlan is false too.
    /// </summary>
    [ObservableProperty] private bool _isMonthlyPlan;
    [ObservableProperty] private bool _isYearlyPlan;

    /// <summary>
    /// BindCoupons keeps these two flags as opposites.
    /// </summary>
    [ObservableProperty] private bool _isCouponAvailable;
    [ObservableProperty] private bool _isCouponNotAvailable;


    /// <summary>
    /// IsCouponApplied decides whether RemoveCoupon does anything, and CouponDiscountAmount keeps
    /// the exact amount taken off so the totals can be restored.
    /// </summary>
    [ObservableProperty] private bool _isCouponApplied;
    [ObservableProperty] private CouponResponseDTO? _appliedCoupon;
    [ObservableProperty] private decimal _couponDiscountAmount;

    /// <summary>
    /// The prices stay as the plan's strings and are turned into integers only for the arithmetic
    /// in Functions.
    /// </summary>
    [ObservableProperty] private string? _actualSubTotal;
    [ObservableProperty] private string? _sellingSubTotal;
    [ObservableProperty] private decimal _totalDiscount;
    /// <summary>
    /// The plan discount plus any coupon discount currently applied.
    /// </summary>
    [ObservableProperty] private decimal _totalOffandDiscountAmount;

    [ObservableProperty] private decimal _grandTotalAmount;


    public ObservableCollection<CouponResponseDTO> AllCouponCodes { get; private set; } = new();


    #endregion
    public SubscriptionCheckoutPageVM(ISubscriptionService subscriptionService, ILoadingService loadingService,
        IStudentService studentService)
    {
        _subscriptionService = subscriptionService;
        _studentService = studentService;
        _loading = loadingService;
    }

    /// <summary>
    /// The toolkit generates a FunctionsCommand from this method for the view to bind to.
    /// </summary>
    [RelayCommand]
    public async Task Functions()
    {
        try
        {
            IsLoading = true;

            //* Get Selected Plan Static Values
            IsMonthlyPlan = App.IsMonthlyPlan;
            IsYearlyPlan = App.IsYearlyPlan;
            SelectedItem = App.SelectedSubscriptionPlan!;

            // For example, an actual price of "999" and a selling price of "799" give
            // TotalDiscount 200 and GrandTotalAmount 799. A price string that is not a whole
            // number makes Convert.ToInt32 throw, which the catch below shows.
            SellingSubTotal = IsMonthlyPlan ? SelectedItem.MonthlySellingPrice : SelectedItem.YearlySellingPrice;
            ActualSubTotal = IsMonthlyPlan ? SelectedItem.MonthlyActualPrice : SelectedItem.YearlyActualPrice;

            TotalDiscount = Convert.ToInt32(ActualSubTotal) - Convert.ToInt32(SellingSubTotal);
            TotalOffandDiscountAmount = TotalDiscount;
            GrandTotalAmount = Convert.ToInt32(SellingSubTotal);

            // Runs after the totals are recomputed, because it clears the coupon fields without
            // adjusting the totals.
            await BindCoupons();
        }
        catch (Exception e)
        {
            await CommonSettings.HandleExceptionAndShow(e, "SubscriptionPageVM", "Please try after sometime");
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
            IsCouponApplied = false;
            AppliedCoupon = null;
            CouponDiscountAmount = 0;


            ResponseDTO<List<CouponResponseDTO>> response = await _subscriptionService.GetAllAvailableCoupons();

            if (response is { IsSuccess: true, Result: not null })
            {
                // The collection is bound to the UI, so it is cleared and refilled on the main
                // thread.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    if (AllCouponCodes.Any())
                    {
                        AllCouponCodes.Clear();
                    }

                    foreach (CouponResponseDTO coupon in response.Result)
                    {
                        AllCouponCodes.Add(coupon);
                    }

                    IsCouponNotAvailable = !AllCouponCodes.Any();
                    IsCouponAvailable = !IsCouponNotAvailable;
                });
            }
            else
            {
                // When the call fails or returns no result, only the flags change and any coupons
                // already listed stay in the collection.
                IsCouponNotAvailable = true;
                IsCouponAvailable = !IsCouponNotAvailable;
            }
        }
        catch (Exception e)
        {
            await CommonSettings.HandleExceptionAndShow(e, nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
        }
    }

    public async Task ApplyCoupon(CouponResponseDTO selected)
    {
        try
        {
            // Removing the old coupon first restores the totals, so a new percentage is worked out
            // on the pre-coupon total and coupons never stack.
            if (IsCouponApplied)
            {
                await RemoveCoupon();
            }

            IsCouponApplied = true;

            if (selected?.CType?.Trim() == "Percentage")
            {
                // For example, a grand total of 800 with a 10 percent coupon gives a discount of
                // 80 and a grand total of 720.
                CouponDiscountAmount = GrandTotalAmount * Convert.ToDecimal(selected.CValue) / 100;

                TotalOffandDiscountAmount += CouponDiscountAmount;

                GrandTotalAmount -= CouponDiscountAmount;
            }
            else if (selected?.CType?.Trim() == "Value")
            {
                // Taken up to the grand total, so a larger value brings the total to 0, not below.
                CouponDiscountAmount = Math.Min(Convert.ToDecimal(selected.CValue), GrandTotalAmount);
                TotalOffandDiscountAmount += CouponDiscountAmount;
                GrandTotalAmount -= CouponDiscountAmount;
            }


            // Clears the flag on every listed coupon, so only the selected one shows as applied.
            AllCouponCodes.ForEach(o => o.IsApplied = false);
            selected.IsApplied = true;
            AppliedCoupon = selected;
        }
        catch (Exception e)
        {
            await CommonSettings.HandleExceptionAndShow(e, nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
        }
    }

    public async Task RemoveCoupon()
    {
        try
        {
            if (IsCouponApplied)
            {
                IsCouponApplied = false;

                // Reverses ApplyCoupon exactly: in the example above, 720 plus 80 brings the grand
                // total back to 800.
                TotalOffandDiscountAmount -= CouponDiscountAmount;
                GrandTotalAmount += CouponDiscountAmount;
                CouponDiscountAmount = 0;

                AllCouponCodes.ForEach(o => o.IsApplied = false);
                AppliedCoupon = null;
            }
        }
        catch (Exception e)
        {
            await CommonSettings.HandleExceptionAndShow(e, nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
        }
    }

    public async Task ConfirmPayment()
    {
        try
        {
            //? We need to Send -> CouponId ,  SubscriptionGuid , DurationType

            if (SelectedItem is null)
            {
                await CommonSettings.HandleExceptionAndShow(new Exception("Please select a plan"),
                    nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
                return;
            }

            // CouponId is 0 when no coupon is applied, and DurationType is empty when neither plan
            // flag is set.
            var request = new SubscriptionRequestDTO
            {
                CouponId = AppliedCoupon?.Id ?? 0,
                SubscriptionGuid = SelectedItem.SubscriptionGuid,
                DurationType = IsMonthlyPlan ? "Monthly" : IsYearlyPlan ? "Yearly" : ""
            };

            ResponseDTO<InstaMojoOrderResponse> response;
            // The loader is closed before the response is checked, so it does not stay open on the
            // early return or on the error path, nor when the request throws.
            using (await _loading.Show())
                response = await _subscriptionService.CreateOrderAndInstaMojoPaymentRequest(request);
            // A null response ends the method without a message.
            if (response is null) return;
            if (response.IsSuccess && response.Result is not null)
            {
                // Navigation happens on the main thread and passes the order's long URL and order
                // guid to the payment page.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var data = response.Result!;
                    await Shell.Current.Navigation.PushAsync(new InstaMojoPaymentPage(data.longurl, data.orderGuid));
                });
            }
            else
            {
                await CommonSettings.HandleExceptionAndShow(new Exception(response.Message),
                    nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
            }
        }
        catch (Exception e)
        {
            await CommonSettings.HandleExceptionAndShow(e, nameof(SubscriptionCheckoutPageVM), "Please try after sometime");
        }
    }
}
