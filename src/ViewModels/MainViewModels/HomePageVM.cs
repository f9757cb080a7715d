/*
 * Functions loads the plan list, picks the three plans by keyword, resets the page counters and
 * fetches page one of all three course lists together. Each NextPage command fetches the next page
 * of one list and appends it. RefreshFlags then recomputes from the lists which sections show and
 * which offer more. Plan and list changes inside the loads run on the main thread, and a
 * "ResetData" session message reruns Functions.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LorbeTo.Helpers;
using LorbeTo.MessagingServices;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Services.IServices;

namespace LorbeTo.ViewModels.MainViewModels;

/// <summary>
/// The Home tab: the Grow, Learn and Free plans, each with its courses loaded page by page.
/// </summary>
public partial class HomePageVM : ObservableObject, IRecipient<SessionMessagingService>
{
    /// <summary>
    /// Page size of every course request. With 25 courses on the server, pages 1, 2 and 3 bring 10,
    /// 10 and 5.
    /// </summary>
    private const int PageSize = 10;
    private readonly ISubscriptionService _subscriptionService;
    private readonly ICourseService _courseService;
    /// <summary>
    /// Last page requested for each list. Functions resets them to 1, and each NextPage raises one
    /// before fetching.
    /// </summary>
    private int _growPageNumber, _learnPageNumber, _freePageNumber;

    [ObservableProperty] private bool _isRefreshing;

    [ObservableProperty] private HomeSubscriptionResponseDTO _growSubscription;
    [ObservableProperty] private HomeSubscriptionResponseDTO _learnSubscription;
    [ObservableProperty] private HomeSubscriptionResponseDTO _freeSubscription;

    [ObservableProperty] private bool _isGrowHasData;
    [ObservableProperty] private bool _isLearnHasData;
    [ObservableProperty] private bool _isFreeHasData;

    [ObservableProperty] private bool _isGrowLoading;
    [ObservableProperty] private bool _isLearnLoading;
    [ObservableProperty] private bool _isFreeLoading;

    [ObservableProperty] private bool _isGrowPending;
    [ObservableProperty] private bool _isLearnPending;
    [ObservableProperty] private bool _isFreePending;

    [ObservableProperty] private bool _growNextPageLoading;
    [ObservableProperty] private bool _learnNextPageLoading;
    [ObservableProperty] private bool _freeNextPageLoading;

    public ObservableCollection<AllCourseResponseDTO> AllGrowCoruses { get; } = new ObservableCollection<AllCourseResponseDTO>();
    public ObservableCollection<AllCourseResponseDTO> AllLearnCoruses { get; } = new ObservableCollection<AllCourseResponseDTO>();
    public ObservableCollection<AllCourseResponseDTO> AllFreeCoruses { get; } = new ObservableCollection<AllCourseResponseDTO>();

    public HomePageVM(ISubscriptionService subscriptionService, ICourseService courseService)
    {
        _subscriptionService = subscriptionService;
        _courseService = courseService;
        // The messenger holds this instance weakly, and Receive handles the session message.
        WeakReferenceMessenger.Default.Register(this);
    }

    /// <summary>
    /// Loads the three plans, then the first page of each plan's courses.
    /// </summary>
    [RelayCommand]
    public async Task Functions()
    {
        try
        {
            IsGrowLoading = IsLearnLoading = IsFreeLoading = true;
            var plans = await _subscriptionService.GetAllHomeSubscriptionPlans();
            // On failure the lists keep what they held, and finally still clears the loading flags
            // and recomputes the others.
            if (!plans.IsSuccess || plans.Result == null)
            {
                await CommonSettings.HandleStatusAndShow(plans.ResponseCode, plans.Message, nameof(HomePageVM), "Please try after sometime");
                return;
            }
            // The plans are bound to the page, so they are set on the main thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                GrowSubscription = FindPlan(plans.Result, "Grow");
                LearnSubscription = FindPlan(plans.Result, "Learn");
                FreeSubscription = FindPlan(plans.Result, "Free");
            });
            // Set before the loads, which receive the page number by value.
            _growPageNumber = _learnPageNumber = _freePageNumber = 1;
            // The three loads run side by side. Each catches its own errors, so one failing list
            // does not stop the others.
            await Task.WhenAll(
                LoadCourses(GrowSubscription, AllGrowCoruses, _growPageNumber, true),
                LoadCourses(LearnSubscription, AllLearnCoruses, _learnPageNumber, true),
                LoadCourses(FreeSubscription, AllFreeCoruses, _freePageNumber, true));
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(HomePageVM), "Please try after sometime");
        }
        finally
        {
            IsGrowLoading = IsLearnLoading = IsFreeLoading = false;
            RefreshFlags();
        }
    }

    [RelayCommand]
    public async Task GrowNextPage()
    {
        GrowNextPageLoading = true;
        // Hides the more-pages state during the fetch. RefreshFlags sets it again afterwards.
        IsGrowPending = false;
        await LoadCourses(GrowSubscription, AllGrowCoruses, ++_growPageNumber, false);
        GrowNextPageLoading = false;
        RefreshFlags();
    }

    [RelayCommand]
    public async Task LearnNextPage()
    {
        LearnNextPageLoading = true;
        IsLearnPending = false;
        await LoadCourses(LearnSubscription, AllLearnCoruses, ++_learnPageNumber, false);
        LearnNextPageLoading = false;
        RefreshFlags();
    }

    [RelayCommand]
    public async Task FreeNextPage()
    {
        FreeNextPageLoading = true;
        IsFreePending = false;
        await LoadCourses(FreeSubscription, AllFreeCoruses, ++_freePageNumber, false);
        FreeNextPageLoading = false;
        RefreshFlags();
    }

    private static HomeSubscriptionResponseDTO FindPlan(List<HomeSubscriptionResponseDTO> plans, string keyWord)
    {
        // Matched case-insensitively on SubKeyWord. A missing plan gives null, which LoadCourses
        // turns into an empty list.
        var plan = plans.FirstOrDefault(p => string.Equals(p.SubKeyWord, keyWord, StringComparison.OrdinalIgnoreCase));
        if (plan != null)
            plan.SIconSrc = keyWord.ToLower() + ".png";
        return plan;
    }

    /// <summary>
    /// Fetches one page of a plan's courses; a fresh load clears the list first.
    /// </summary>
    private async Task LoadCourses(HomeSubscriptionResponseDTO plan, ObservableCollection<AllCourseResponseDTO> courses, int pageNumber, bool clear)
    {
        try
        {
            if (clear)
                await MainThread.InvokeOnMainThreadAsync(courses.Clear);
            if (plan == null)
                return;
            // The plan's keyword is sent as the subscription filter.
            var response = await _courseService.GetAllCourseWithFilters(pageNumber, PageSize, subscriptionType: plan.SubKeyWord);
            if (!response.IsSuccess || response.Result == null)
            {
                await CommonSettings.HandleStatusAndShow(response.ResponseCode, response.Message, nameof(HomePageVM), "Please try after sometime");
                return;
            }
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Appends, so when clear is false a further page follows the pages already shown.
                foreach (var item in response.Result)
                    courses.Add(item);
            });
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(HomePageVM), "Please try after sometime");
        }
    }

    /// <summary>
    /// A section shows when its plan has courses; more pages are pending while fewer than the
    /// server's total are loaded.
    /// </summary>
    private void RefreshFlags()
    {
        IsGrowHasData = GrowSubscription != null && AllGrowCoruses.Any();
        IsLearnHasData = LearnSubscription != null && AllLearnCoruses.Any();
        IsFreeHasData = FreeSubscription != null && AllFreeCoruses.Any();
        // The total is read from the first item. With TotalCount 25, ten loaded courses leave the
        // list pending and twenty-five do not. An empty list is never pending.
        IsGrowPending = AllGrowCoruses.Any() && AllGrowCoruses.Count < AllGrowCoruses[0].TotalCount;
        IsLearnPending = AllLearnCoruses.Any() && AllLearnCoruses.Count < AllLearnCoruses[0].TotalCount;
        IsFreePending = AllFreeCoruses.Any() && AllFreeCoruses.Count < AllFreeCoruses[0].TotalCount;
    }

    /// <summary>
    /// Runs as async void from the messenger, so Functions' own catch is what keeps its errors from
    /// escaping.
    /// </summary>
    public async void Receive(SessionMessagingService message)
    {
        if (message.Value == "ResetData")
        {
            await Functions();
        }
    }
}
