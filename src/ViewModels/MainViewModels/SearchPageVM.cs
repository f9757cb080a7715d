/*
 * Backs a course search screen. It first loads the sort options, categories and instructors that
 * feed the filter popup. It then fetches courses one page at a time from the course service, using
 * the current search text, sort value and category and instructor ids, and adds each page to
 * AllDatas. Applying filters copies their values from App, counts how many are active and reloads
 * from page 1, while NextPage adds the following page. Every change to a bound collection runs on
 * the main thread, and a "ResetData" session message reloads the lookup lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
 
using LorbeTo.Helpers;
using LorbeTo.MessagingServices;
using LorbeTo.Models.BindingModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using LorbeTo.Views.Popups;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace LorbeTo.ViewModels.MainViewModels
{

    public partial class SearchPageVM : ObservableObject, IRecipient<SessionMessagingService>
    {
        private readonly ICourseService _courseService;
        private readonly ILoadingService _loadingService;
        private readonly IMasterService _masterService;


        /// <summary>
        /// Each of these fields produces a public notifying property (IsLoading, PageNumber, and so
        /// on) that the page binds to and that the methods below set.
        /// </summary>
        [ObservableProperty] bool _isLoading = false;
        [ObservableProperty] bool _isRefreshing = false;
        [ObservableProperty] string _currentTittle;
        [ObservableProperty] bool _isNoData;
        [ObservableProperty] bool _isDatasPending;
        [ObservableProperty] bool _nextPageLoading;
        /// <summary>
        /// Passed unchanged to the course query as the page size; nothing in this class assigns it.
        /// </summary>
        [ObservableProperty] int _pageSize;
        [ObservableProperty] string _dataTittle;
        [ObservableProperty] string _filterTittle;
        /// <summary>
        /// Starts at 0 until GetDataFromAPI(true) sets it to 1; NextPage then raises it by one per
        /// page.
        /// </summary>
        [ObservableProperty] int _pageNumber;
        [ObservableProperty] bool _isFiltered;
        [ObservableProperty] bool _isMicEnabled = true;
        [ObservableProperty] bool _isFilterEnabled = true;
        [ObservableProperty] string _sortByFilter;
        [ObservableProperty] StaticFilter _selectedSortBy;
        [ObservableProperty] string _categoryIds;
        [ObservableProperty] string _instructorIds;
        [ObservableProperty] string _searchText;
        [ObservableProperty] string _placeholderText;
        [ObservableProperty] bool _isSearchFocus;
        [ObservableProperty] string _navigatedFrom;

        /// <summary>
        /// Holds every page loaded so far. Only GetDataFromAPI(clear: true) empties it, so NextPage
        /// keeps adding to it.
        /// </summary>
        public ObservableCollection<AllCourseResponseDTO> AllDatas { get; private set; } = new ObservableCollection<AllCourseResponseDTO>();
        public ObservableCollection<StaticFilter> ShortByFilters { get; private set; } = new ObservableCollection<StaticFilter>();


        public ObservableCollection<CategoryResponseDTO> AllCategoryResponses { get; private set; } = new ObservableCollection<CategoryResponseDTO>();
        public ObservableCollection<InstructorResponseDTO> AllInstructorDtos { get; private set; } = new ObservableCollection<InstructorResponseDTO>();

        /// <summary>
        /// Stops a second popup from opening while PushModalAsync is still awaited.
        /// </summary>
        bool _isPopupOpen;
        public SearchPageVM(ICourseService courseService, ILoadingService loadingService, IMasterService masterService)
        {

            _courseService = courseService;
            _loadingService = loadingService;
            _masterService = masterService;
            // Registers for SessionMessagingService messages so Receive is called. The weak
            // reference does not keep this view model alive.
            WeakReferenceMessenger.Default.Register(this);
            // Not awaited, so the constructor returns before the lookup lists are filled.
            // Functions handles its own exceptions.
            Functions();
        }

        [RelayCommand]
        public async Task Functions()
        {
            try
            {
              
                var sortByFilters = StaticFilter.GetSortByFilters();
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Clearing first means a rerun from Receive replaces the entries instead of
                    // adding duplicates.
                    if (ShortByFilters.Any())
                    {
                        ShortByFilters.Clear();
                    }

                    foreach (var filter in sortByFilters)
                    {
                        ShortByFilters.Add(filter);
                    }
                });

                ResponseDTO<List<CategoryResponseDTO>> aPIResponseCats = await _masterService.GetAllCategories();
                if (aPIResponseCats.IsSuccess)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        if (AllCategoryResponses.Any())
                        {
                            AllCategoryResponses.Clear();
                        }

                        foreach (var resp in aPIResponseCats.Result)
                        {
                            AllCategoryResponses.Add(resp);
                        }
                    });

                }
                else
                    await CommonSettings.MakeSnackBarNotification("Please try after sometime");

                ResponseDTO<List<InstructorResponseDTO>> aPIResponseInstrs = await _masterService.GetAllInstructors();
                if (aPIResponseInstrs.IsSuccess)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                      
                        if (AllInstructorDtos.Any())
                        {
                            AllInstructorDtos.Clear();
                        }

                        foreach (var resp in aPIResponseInstrs.Result)
                        {
                            AllInstructorDtos.Add(resp);
                        }
                    });
                }
                else
                    await CommonSettings.MakeSnackBarNotification("Please try after sometime");

            }
            catch (Exception e)
            {
                await CommonSettings.HandleExceptionAndShow(e, "SearchPageVM");
            }
        }






        [RelayCommand]
        public async Task GetDataFromAPI(bool clear = false)
        {
            try
            {
                // Blocks further paging until GetAllCourses works out again whether more courses
                // remain.
                IsDatasPending = false;
                if (clear)
                {
                    IsLoading = true;
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        AllDatas.Clear();
                    });
                    PageNumber = 1;
                }
                await GetAllCourses();
            }
            catch (Exception e)
            {
                await CommonSettings.HandleExceptionAndShow(e, "SearchPageVM");
            }
            finally
            {
                // Runs even after a failure, so the title always matches whatever AllDatas holds.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Two or more items show the first item's TotalCount. For example, 20 loaded
                    // out of a total of 57 gives "57 Courses Found".
                    DataTittle = AllDatas.Count switch
                    {
                        0 => "No Courses Found",
                        1 => $"1 Courses Found",
                        _ => $"{AllDatas[0].TotalCount} Courses Found"
                    };
                });
                IsLoading = false;
            }

        }






        [RelayCommand]
        public async Task GetAllCourses()
        {
            try
            {

                ResponseDTO<List<AllCourseResponseDTO>> aPIResponse = await _courseService.GetAllCourseWithFilters(PageNumber, PageSize, SearchText, SortByFilter, CategoryIds, InstructorIds);
                if (!aPIResponse.IsSuccess)
                {
                    await CommonSettings.HandleStatusAndShow(aPIResponse.ResponseCode, aPIResponse.Message, "SearchPageVM");
                }
                else
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // Fills in the badge fields before adding each item, so the bound view
                        // gets complete items.
                        foreach (AllCourseResponseDTO allCourseResponseDTO in aPIResponse?.Result)
                        {
                            // Only the last "|" segment picks the badge. For example, "learn|Grow"
                            // becomes "grow" after lower-casing and trimming, which gives
                            // grow.png. A value that matches no case leaves SIconSrc and SText as
                            // they were.
                            string[] subs = allCourseResponseDTO.SubscriptionType.Split("|", StringSplitOptions.None);
                            switch (subs[subs.Length - 1].ToLower().Trim())
                            {
                                case "free":
                                    allCourseResponseDTO.SIconSrc = "free.png";
                                    allCourseResponseDTO.SText = "Free";
                                    break;
                                case "learn":
                                    allCourseResponseDTO.SIconSrc = "learn.png";
                                    allCourseResponseDTO.SText = "Learn";
                                    break;
                                case "grow":
                                    allCourseResponseDTO.SIconSrc = "grow.png";
                                    allCourseResponseDTO.SText = "Grow";
                                    break;
                            }

                            AllDatas.Add(allCourseResponseDTO);
                        }
                    });
                    if (AllDatas.Any())
                    {
                        IsNoData = false;
                        // The first item's TotalCount is used as the total across all pages. With
                        // 40 loaded and a total of 57, IsDatasPending is true and more pages can
                        // be requested.
                        int totalCourses = AllDatas[0].TotalCount;
                        IsDatasPending = AllDatas.Count < totalCourses;
                        // The keyboard is hidden only when results exist.
                        await CommonSettings.HideKeyboard();
                    }
                    else
                    {
                        // Set only when even the combined list is empty, so an empty later page
                        // does not hide the earlier results.
                        IsNoData = true;
                        IsDatasPending = false;
                    }
                }

            }
            catch (Exception e)
            {
                await CommonSettings.HandleExceptionAndShow(e, "SearchPageVM");
            }
        }


        [RelayCommand]
        public async Task NextPage()
        {
            try
            {
                NextPageLoading = true;
                PageNumber += 1;
                await GetDataFromAPI();
            }
            catch (Exception e)
            {
                await CommonSettings.HandleExceptionAndShow(e, "SearchPageVM");
            }
            finally
            {
                // Reset in finally so the next-page indicator always turns off.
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
                int count = 0;

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    string categoryIds = App.CategoryIds;
                    string instructorIds = App.InstructorIds;
                    string sortByFilter = App.SortByFilter;

                    if (!string.IsNullOrWhiteSpace(categoryIds))
                    {
                        CategoryIds = categoryIds;
                        count++;
                    }
                    else
                        CategoryIds = null;

                    if (!string.IsNullOrWhiteSpace(instructorIds))
                    {
                        InstructorIds = instructorIds;
                        count++;
                    }
                    else
                        InstructorIds = null;

                    if (!string.IsNullOrWhiteSpace(sortByFilter) && sortByFilter.ToLower() != "all")
                    {
                        SortByFilter = sortByFilter;
                        count++;
                    }
                    else
                        SortByFilter = null;

                    string filterInfo = "";


                    // For example, categories set, instructors blank and a sort other than "all"
                    // give a count of 2, which shows "2 Filters Applied". A count of 0 leaves the
                    // title empty.
                    switch (count)
                    {
                        case 0:
                            filterInfo = ""; break;
                        case 1:
                            filterInfo = $"1 Filter Applied"; break;
                        default:
                            filterInfo = $"{count} Filters Applied"; break;
                    }

                    IsFiltered = count > 0;                    
                    FilterTittle = filterInfo;
                });

                // Filters change the result set, so the list is cleared and fetched again from
                // page 1.
                await GetDataFromAPI(true);                
            }
            catch (Exception e)
            {
                await CommonSettings.HandleExceptionAndShow(e, "SearchPageVM");
            }
        }

        public async Task ShowFilterPopup()
        {
            try
            {
                if (_isPopupOpen) return;

                _isPopupOpen = true;
                // The popup gets the lookup collections loaded by Functions and binds to this view
                // model, so its controls share these properties.
                var popup = new FilterPopup(AllCategoryResponses, AllInstructorDtos, ShortByFilters);
                popup.BindingContext = this;
                // Applying in the popup runs ApplyFilters, which triggers the reload.
                popup.ApplyFilter += async () => await ApplyFilters();
                await Shell.Current.Navigation.PushModalAsync(popup);

            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "SearchPageVM");
            }
            finally
            {
                // Cleared once the push has finished or failed, so the guard only covers the time
                // the push is awaited.
                _isPopupOpen = false;
            }
        }

        /// <summary>
        /// The async void signature matches IRecipient. Only "ResetData" reacts, and it reloads the
        /// lookup lists without touching AllDatas.
        /// </summary>
        public async void Receive(SessionMessagingService message)
        {
            if (message.Value == "ResetData")
            {
                await Functions();
            }
        }
    }
}
