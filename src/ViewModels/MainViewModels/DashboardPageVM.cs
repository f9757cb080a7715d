/*
 * Loads a course dashboard: the subscription-plan, sort, category and instructor lists, then a
 * paged, filtered course list. Functions fills the lookup collections one after another and ends
 * with GetDataFromAPI(true), which resets paging and calls GetAllCourses. NextPage advances
 * PageNumber and calls GetDataFromAPI without clearing, so each new page is appended to AllDatas.
 * ApplyFilters copies the filter choices from App properties into this view model and reloads from
 * page one; ShowFilterPopup opens the modal that raises it, and a "ResetData" session message
 * reruns Functions. Bound collections are only changed inside MainThread.InvokeOnMainThreadAsync.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DevExpress.Maui.Mvvm;
using LorbeTo.Helpers;
using LorbeTo.Models.BindingModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using LorbeTo.Views.Popups;
using LorbeTo.MessagingServices;
using LorbeTo.Models.ResponseModels.CommonModels;

namespace LorbeTo.ViewModels.MainViewModels;

public partial class DashboardPageVM : ObservableObject, IRecipient<SessionMessagingService>
{
    private readonly ICourseService _courseService;
    private readonly IStudentService _studentService;
    private readonly ILoadingService _loadingService;
    private readonly IMasterService _masterService;
    private readonly ISubscriptionService _subscriptionService;
    [ObservableProperty] private int _courseCount;

    [ObservableProperty] private bool _isLoading;

    [ObservableProperty] private bool _isRefreshing;

    [ObservableProperty] private string _currentTittle;
    [ObservableProperty] private bool _isNoData;
    /// <summary>
    /// True while the server reports more courses than the pages fetched so far; GetAllCourses sets
    /// it and GetDataFromAPI clears it at the start of every load.
    /// </summary>
    [ObservableProperty] private bool _isDatasPending;
    [ObservableProperty] private bool _nextPageLoading;
    /// <summary>
    /// Stays zero until the first cleared load sets it to 20; after that NextPage reuses it.
    /// </summary>
    [ObservableProperty] private int _pageSize;
    [ObservableProperty] private string _dataTittle;
    [ObservableProperty] private string _filterTittle;
    /// <summary>
    /// One-based page index sent with the course query; a cleared load resets it to 1 and NextPage
    /// raises it by one.
    /// </summary>
    [ObservableProperty] private int _pageNumber;
    [ObservableProperty] private bool _isFiltered;
    [ObservableProperty] private bool _isMicEnabled = true;
    [ObservableProperty] private bool _isFilterEnabled = true;
    [ObservableProperty] private string _sortByFilter;
    /// <summary>
    /// Guards ShowFilterPopup against a second call while a push is still in progress.
    /// </summary>
    private bool _isPopupOpen;
    [ObservableProperty] private StaticFilter _selectedSortBy;
    /// <summary>
    /// Set by ApplyFilters from App.CategoryIds, or null when that value is blank, and passed as it
    /// stands to the course query.
    /// </summary>
    [ObservableProperty] private string _categoryIds;
    [ObservableProperty] private string _instructorIds;
    [ObservableProperty] private string _searchText;
    [ObservableProperty] private string _placeholderText;

    /// <summary>
    /// Its SubKeyWord is sent with every course query; when it is null, an empty string is sent
    /// instead.
    /// </summary>
    [ObservableProperty] private HomeSubscriptionResponseDTO _selectedSubscriptionType;
    /// <summary>
    /// Collects every page fetched since the last cleared load; GetAllCourses appends to it and
    /// reads its count and first item.
    /// </summary>
    public ObservableCollection<AllCourseResponseDTO> AllDatas { get; private set; } = new ObservableCollection<AllCourseResponseDTO>();

    /// <summary>
    /// After a successful load, the first entry is the local "All" plan with Id -1, followed by the
    /// plans from the server.
    /// </summary>
    public ObservableCollection<HomeSubscriptionResponseDTO> AllHomeSubscriptionPlans { get; private set; }
    = new ObservableCollection<HomeSubscriptionResponseDTO>();
    public ObservableCollection<StaticFilter> ShortByFilters { get; private set; }
    = new ObservableCollection<StaticFilter>();
    public ObservableCollection<CategoryResponseDTO> AllCategoryResponses { get; private set; }
    = new ObservableCollection<CategoryResponseDTO>();
    public ObservableCollection<InstructorResponseDTO> AllInstructorDtos { get; private set; }
    = new ObservableCollection<InstructorResponseDTO>();
    [ObservableProperty] private bool _isSearchFocus;
    [ObservableProperty] private string _navigatedFrom;

    public DashboardPageVM(ICourseService courseService,ILoadingService loadingService, 
        IMasterService masterService,IStudentService studentService,ISubscriptionService subscriptionService)
    {
        // Initialize the service  
        _courseService = courseService;
        _loadingService = loadingService;
        _studentService = studentService;
        _subscriptionService =subscriptionService;
        _masterService = masterService;
        // The weak registration lets Receive get SessionMessagingService messages without the
        // messenger keeping this instance alive.
        WeakReferenceMessenger.Default.Register(this);
    }

    [RelayCommand]
    public async Task Functions()
    {
        try
        {
            IsLoading = true;
            // The plans load first so that SelectedSubscriptionType can be restored before the
            // course query reads it.
            ResponseDTO<List<HomeSubscriptionResponseDTO>> aPIResponseSubPalns = 
                await _subscriptionService.GetAllHomeSubscriptionPlans();
            if (aPIResponseSubPalns.IsSuccess && aPIResponseSubPalns.Result != null)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    if (AllHomeSubscriptionPlans.Any())
                    {
                        AllHomeSubscriptionPlans.Clear();
                    }
                    // The synthetic "All" entry is added before the server's plans on every
                    // reload, because the collection was just emptied.
                    AllHomeSubscriptionPlans.Add(new HomeSubscriptionResponseDTO()
                    {
                        Id = -1,
                        SubKeyWord = "All",
                        IsSelected = false,
                        Description = "All Subscription Plans"
                    });
                    foreach (var item in aPIResponseSubPalns.Result)
                    {
                        AllHomeSubscriptionPlans.Add(item);
                    }

                    // Restores the plan picked earlier and mirrors its keyword into
                    // App.ClickedSubscriptionPlan, with an empty string when the keyword is null.
                    var storedPlan = App.HomeSelectedSubscriptionPlan;
                    if (storedPlan != null)
                    {
                        storedPlan.IsSelected = true;
                        App.ClickedSubscriptionPlan = storedPlan.SubKeyWord ?? "";
                        SelectedSubscriptionType = storedPlan;

                        AllHomeSubscriptionPlans.ForEach(s =>
                        {
                            // Matching is by SubKeyWord, not by reference, so a plan object kept
                            // from an earlier load still marks the fresh item with the same
                            // keyword as selected.
                            s.IsSelected = (s.SubKeyWord == storedPlan.SubKeyWord);
                        });
                    }
                });
            }
            else
            {                
                // A failed plan load only shows a notice, and the method goes on to load the other
                // lists.
                await CommonSettings.MakeSnackBarNotification("Please try after sometime", "OK");
            }
            // Short By Filters
            var sortByFilters = StaticFilter.GetSortByFilters();
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (ShortByFilters.Any())
                {
                    ShortByFilters.Clear();
                }
                foreach (var item in sortByFilters)
                    ShortByFilters.Add(item);                
            });
            // Get Categories
            var aPIResponseCats = await _masterService.GetAllCategories();
            if (aPIResponseCats.IsSuccess)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    if (AllCategoryResponses.Any())
                    {
                        AllCategoryResponses.Clear();
                    }
                    foreach (var item in aPIResponseCats.Result)
                        AllCategoryResponses.Add(item);
                });
            }
            else
            {                
                await CommonSettings.MakeSnackBarNotification("Please try after sometime", "OK");
            }
            // Get Instructors                
            var aPIResponseInstrs = await _masterService.GetAllInstructors();
            if (aPIResponseInstrs.IsSuccess)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    if (AllInstructorDtos.Any())
                    {
                        AllInstructorDtos.Clear();
                    }
                    foreach (var item in aPIResponseInstrs.Result)
                        AllInstructorDtos.Add(item);
                });
            }
            else
            {                
                await CommonSettings.MakeSnackBarNotification("Please try after sometime", "OK");
            }
            // The course load runs after all the lookup lists and turns IsLoading off itself when
            // it finishes.
            await GetDataFromAPI(true);

        }
        catch (Exception ex)
        {
            // A step that throws before the course load leaves the indicator on otherwise.
            IsLoading = false;
            await CommonSettings.HandleExceptionAndShow(ex, nameof(DashboardPageVM),
                "Please try after sometime");
        }
    }

    [RelayCommand]
    public async Task GetDataFromAPI(bool clear = false)
    {
        try
        {
            // Cleared before the request so the load-more state stays off while data is in flight.
            IsDatasPending = false;
            // A cleared load starts over: it empties the list and resets to page 1 with 20 items.
            // Without it, the caller must already have advanced PageNumber.
            if (clear)
            {
                IsLoading = true;
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    AllDatas.Clear();
                });
                PageNumber = 1;
                PageSize = 20;
            }
            await GetAllCourses();
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(DashboardPageVM),
                "Please try after sometime");
        }
        finally
        {
            // Runs on success and on failure, so the indicator set by Functions or a cleared load
            // always ends.
            IsLoading = false;
        }
    }

    [RelayCommand]
    public async Task GetAllCourses()
    {
        try
        {
            try
            {
                // Sends the current page and every filter property at once; a null search text,
                // sort or id list is passed on unchanged.
                var aPIResponse = await _courseService.GetAllCourseWithFilters(PageNumber,PageSize,SearchText,
                    SortByFilter,CategoryIds,InstructorIds, SelectedSubscriptionType?.SubKeyWord??"");
                // On failure, no items are added, but the finally block still refreshes DataTittle
                // and turns IsLoading off.
                if (!aPIResponse.IsSuccess || aPIResponse.Result == null)
                {
                    await CommonSettings.HandleStatusAndShow(aPIResponse.ResponseCode, aPIResponse.Message
                        ,nameof(DashboardPageVM),
                        "Please try after sometime");
                    return;
                }
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    foreach (var item in aPIResponse.Result)
                    {
                        // SubscriptionType is split on '|' and lowercased, so "Learn|Grow" becomes
                        // ["learn", "grow"].
                        string[]? subs = item?.SubscriptionType
                        ?.Split('|')?.Select(s => s.ToLower())?.ToArray();                                                
                        // Items whose SubscriptionType is null are not added to the list.
                        if (subs != null && subs.Any() && item!=null)
                        {
                            // The checks run in the order grow, learn, free, so the ["learn",
                            // "grow"] example gets the Grow badge.
                            if (subs.Contains("grow"))
                            {
                                item.SIconSrc = "grow.png";
                                item.SText = "Grow";
                            }
                            else if (subs.Contains("learn"))
                            {
                                item.SIconSrc = "learn.png";
                                item.SText = "Learn";
                            }
                            else if (subs.Contains("free"))
                            {
                                item.SIconSrc = "free.png";
                                item.SText = "Free";
                            }
                            else
                            {
                                item.SIconSrc = "free.png";
                                item.SText = "Free";
                            }
                            AllDatas.Add(item);
                        }
                    }
                });
                // Checks the whole accumulated list, so an empty later page still counts as having
                // data.
                if (AllDatas.Any())
                {
                    IsNoData = false;
                    // TotalCount is read from the first item, assuming every item carries the same
                    // server-wide total. Pending counts the server's pages, not the listed items,
                    // which fall short when items are dropped: with pages of 20 and a total of 45,
                    // pages 1 and 2 leave more pending.
                    var totalC = AllDatas[0].TotalCount;
                    IsDatasPending = PageNumber * PageSize < totalC;
                }
                else
                {
                    // Nothing has been listed since the last clear, so the empty state shows and
                    // no further page is offered.
                    IsNoData = true;
                    IsDatasPending = false;
                }
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, nameof(DashboardPageVM),
                    "Please try after sometime");
            }
        }
        finally
        {
            //setting the data tittle
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // With several items, the title shows the server total from the first item rather
                // than the listed count, so 20 shown out of 45 reads "45 Courses Found".
                DataTittle = AllDatas.Count switch
                {
                    0 => "No Courses Found",
                    1 => "1 Course Found",
                    _ => $"{AllDatas[0].TotalCount} Courses Found"
                };
            });
            IsLoading = false;
        }
    }
    [RelayCommand]
    public async Task NextPage()
    {
        try
        {
            NextPageLoading = true;
            // The page is advanced before the load; GetDataFromAPI, called without clear, keeps
            // the existing items and PageSize, so the new page is appended.
            PageNumber += 1;
            await GetDataFromAPI();
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(DashboardPageVM),
                "Please try after sometime");
        }
        finally
        {
            // Turns the next-page indicator off whether the load succeeded or not.
            NextPageLoading = false;
        }
    }

    [RelayCommand]
    public async Task ShowFilter()
    {
    }
    [RelayCommand]
    public async Task ApplyFilters()
    {
        try
        {
            // Counts how many of the three filters are active, for IsFiltered and FilterTittle.
            int count = 0;
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                var categoryIds = App.CategoryIds;
                var instructorIds = App.InstructorIds;
                var sortByFilter = App.SortByFilter;
                // A blank value clears the filter to null rather than keeping the previous one.
                if (!string.IsNullOrWhiteSpace(categoryIds))
                {
                    CategoryIds = categoryIds;
                    count++;
                }
                else
                {
                    CategoryIds = null;
                }
                if (!string.IsNullOrWhiteSpace(instructorIds))
                {
                    InstructorIds = instructorIds;
                    count++;
                }
                else
                {
                    InstructorIds = null;
                }
                if (!string.IsNullOrWhiteSpace(sortByFilter))
                {
                    // "all" in any letter case means no sort, so it is not counted as a filter.
                    if (sortByFilter.ToLower() != "all")
                    {
                        SortByFilter = sortByFilter;
                        count++;
                    }
                    else
                    {
                        SortByFilter = null;
                    }
                }
                else
                {
                    SortByFilter = null;
                }
                IsFiltered = count > 0;
                // For example, a category and a sort give 2, so the title is "2 Filters Applied";
                // with none active the title is empty.
                FilterTittle = count switch
                {
                    > 1 => $"{count} Filters Applied",
                    1 => "1 Filter Applied",
                    _ => ""
                };
            });
            // Filters change the result set, so the list reloads from page 1 rather than
            // appending.
            await GetDataFromAPI(true);            
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(DashboardPageVM),
                "Please try after sometime");
        }
    }
    public async Task ShowFilterPopup()
    {
        try
        {
            if (_isPopupOpen) return;
            _isPopupOpen = true;
            // The popup gets this view model's own collections, so it shows the lists Functions
            // loaded.
            var popup = new FilterPopup(AllCategoryResponses,AllInstructorDtos,ShortByFilters);
            popup.BindingContext = this; // So popup can trigger commands
            // Each call creates a new popup and subscribes a new handler, which reloads the list
            // through ApplyFilters.
            popup.ApplyFilter += async () => await ApplyFilters();            
            await Shell.Current.Navigation.PushModalAsync(popup);
        }
        catch (Exception ex)
        {

            await CommonSettings.HandleExceptionAndShow(ex, nameof(DashboardPageVM),
                "Please try after sometime");
        }
        finally
        {
            // The flag is cleared once this method ends, so it only blocks re-entry while the
            // modal push is being awaited.
            _isPopupOpen = false;
        }
    }
    public async Task<bool> CheckCourseSubscription(int courseId)
    {
        try
        {            
            var rDto = await _studentService.CheckCourseSubscription(courseId);
            // Returns true only for a non-null response that succeeded, has code 200 and a Result
            // of true.
            return rDto != null && rDto.IsSuccess && rDto.ResponseCode == 200 && rDto.Result;
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(DashboardPageVM), 
                "Please try after sometime");
            // An exception is shown to the user and treated as not subscribed.
            return false;
        }
    }

    /// <summary>
    /// This is async void because it implements the messenger's Receive; Functions catches its own
    /// exceptions.
    /// </summary>
    public async void Receive(SessionMessagingService message)
    {
        // Only the "ResetData" value reloads the page; any other message value is ignored.
        if (message.Value == "ResetData")
        {
            await Functions();
        }
    }
}
