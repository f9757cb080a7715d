/*
 * Code-behind for a course list page with a search field: it binds a DashboardPageVM, starts
 * paging at page 1 with 20 items, and sends each reload through the view model's GetDataFromAPI.
 * Typed search text is debounced by a shared CancellationTokenSource, so only the last change
 * within a second reaches the API, while voice input goes through the same search field. Tapping a
 * course asks the view model whether it is subscribed and navigates to one of two Shell routes
 * with the course id. Most handlers report failures through CommonSettings.HandleExceptionAndShow
 * rather than letting them escape an async void.
 */
using CommunityToolkit.Maui.Media;
using DevExpress.Maui.CollectionView;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels.MainViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using LorbeTo.Models.RequestModels;
using LorbeTo.Views.SubViews;
using IDispatcher = Microsoft.Maui.Dispatching.IDispatcher;
using Size = Microsoft.Maui.Graphics.Size;

namespace LorbeTo.Views.MainViews;

public partial class DashboardPage : ContentPage
{
    readonly DashboardPageVM _vm;
    /// <summary>
    /// Source for the pending one-second search delay; null until the first non-empty search, and
    /// replaced on each change so that cancelling it stops only the wait still running.
    /// </summary>
    CancellationTokenSource _searchDebounceCts;
    
    public DashboardPage(DashboardPageVM pageVM)
    {
        InitializeComponent();
        // Both are set so the handlers can use _vm directly instead of casting BindingContext.
        BindingContext = _vm = pageVM;
        searchBar.Loaded += (s, e) =>
        {
            searchBar.Focus();
            searchBar.CursorPosition = searchBar.Text != null ? (searchBar.Text.Length) + 1 : 1;
        };

        // Paging starts at page 1 with 20 items per page, set before any navigation starts a load.
        _vm.PageSize = 20;
        _vm.PageNumber = 1;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Home and My Subscription store the plan in App before coming here; a newly chosen plan
        // reloads the list, while coming back from a course page keeps it.
        if (_vm.SelectedSubscriptionType != App.HomeSelectedSubscriptionPlan)
            _ = Task.Run(_vm.Functions);
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        // The keyboard is hidden through the main thread so it does not stay open over the next
        // page.
        await MainThread.InvokeOnMainThreadAsync(CommonSettings.HideKeyboard);
    }
    
    private async void RefreshView_Refreshing(object sender, EventArgs e)
    {
        // Clearing a field that already holds "" raises no TextChanged, so the reload is done
        // here then.
        bool wasEmpty = searchBar.Text == "";
        searchBar.Text = "";
        _vm.SearchText = "";
        _vm.PlaceholderText = "Search Products";
        // The refresh spinner stops at once rather than after the reload finishes.
        _vm.IsRefreshing = false;
        if (wasEmpty)
        {
            await _vm.GetDataFromAPI(true);
        }
    }

    private async void Search_TextChanged(object sender, TextChangedEventArgs e)
    {
        try {
            if (!string.IsNullOrEmpty(_vm.SearchText))
            {
                _vm.SearchText = searchBar.Text;
                _vm.NavigatedFrom = "FromSearch";

                // Each change cancels the wait started by the one before: typing "a", "ab", "abc"
                // within a second cancels the first two delays, so only "abc" reaches
                // GetDataFromAPI, one second after the last keystroke.
                _searchDebounceCts?.Cancel();
                _searchDebounceCts = new CancellationTokenSource();
                var token = _searchDebounceCts.Token;

                try
                {
                    await Task.Delay(1000, token);

                    // This also covers a cancel that lands after the delay has finished but before
                    // the reload starts.
                    if (!token.IsCancellationRequested)
                    {
                        await _vm.GetDataFromAPI(true);
                    }
                }
                catch (TaskCanceledException){}
                catch (Exception ex)
                {
                    await CommonSettings.HandleExceptionAndShow(ex, "SearchPage", "Please try after sometime");
                }
            }
            else
            {
                // With an empty search value the list reloads at once, without the delay.
                await _vm.GetDataFromAPI(true);
            }
        } catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "SearchPage", "Please try after sometime");
        }
    }

    private AllCourseResponseDTO GetSelectedItem(object sender)
    {
        // Null when sender is not a BindableObject or its BindingContext is another type, which
        // Product_Clicked treats as nothing to open.
        return (sender as BindableObject)?.BindingContext as AllCourseResponseDTO;
    }
    
    private async void Product_Clicked(object sender, EventArgs e)
    {
        try
        {
            var course = GetSelectedItem(sender);
            if (course == null) return;
            // A subscribed course opens its full page; any other opens the page that offers a
            // subscription.
            var page = await _vm.CheckCourseSubscription(course.Id) ? nameof(CourseAvailPage) : nameof(CourseNotAvailPage);
            // For a subscribed course with Id 42 the route is "CourseAvailPage?CourseId=42".
            await Shell.Current.GoToAsync($"{page}?CourseId={course.Id}");
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "SearchPage", "Please try after sometime");
        }
    }
    
    private async void Voice_Recognition_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // The microphone is off while listening, so repeated taps cannot start a second
            // session; finally turns it back on.
            _vm.IsMicEnabled = false;
            if (!await SpeechToText.Default.RequestPermissions(CancellationToken.None))
            {
                await CommonSettings.MakeSnackBarNotification("Please allow the microphone to search by voice", "OK");
                // The finally block still re-enables the microphone on this early return.
                return;
            }
            var result = await SpeechToText.Default.ListenAsync(CultureInfo.CurrentCulture, null, CancellationToken.None);
            if (result.IsSuccessful)
            {
                // The heard text goes into the search field, whose TextChanged runs the search.
                searchBar.Text = result.Text;
            }
            else
            {
                await CommonSettings.MakeSnackBarNotification("Could not hear you, please try again", "OK");
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "SearchPage", "Please try after sometime");
        }
        finally
        {
            _vm.IsMicEnabled = true;
        }
    }

    private async void ShowFilter_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // The filter button stays off while the popup is awaited, so repeated taps cannot open
            // a second one; finally turns it back on even if ShowFilterPopup throws.
            _vm.IsFilterEnabled = false;
            await _vm.ShowFilterPopup();
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "SearchPage", "Please try after sometime");
        }
        finally
        {
            _vm.IsFilterEnabled = true;
        }
    }
    
    private async void RecentSearchesTapped(object sender, TappedEventArgs e)
    {
    }

    private async void ClearRecentSearches(object sender, TappedEventArgs e)
    {
    }
    
    private async void ItemsScrolled(object sender, DXCollectionViewScrolledEventArgs e)
    {
        try
        {
            // Scrolling the list closes the keyboard opened by the search field, which gets focus
            // when the page loads.
            await CommonSettings.HideKeyboard();
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "SearchPage", "Please try after sometime");
        }
    }
}
