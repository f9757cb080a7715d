/*
 * Code-behind for the home page: it binds the injected view model, starts its loading, and turns
 * taps into Shell navigation. A course tap goes to CourseAvailPage with the course id in the
 * query. The see-all taps and the search bar set the static App properties IsFromSearch and
 * HomeSelectedSubscriptionPlan before going to DashboardPage. Navigation failures go to
 * CommonSettings.HandleExceptionAndShow.
 */
using DevExpress.Maui.CollectionView;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels.MainViewModels;
using System.Runtime.CompilerServices;

namespace LorbeTo.Views.MainViews;

public partial class HomePage : ContentPage
{
    #region Variables  
    /// <summary>
    /// The same instance as BindingContext; the refresh and see-all handlers read it.
    /// </summary>
    private readonly HomePageVM _vm;
    #endregion 
    public HomePage(HomePageVM pageVM)
    {
        InitializeComponent();
        BindingContext = _vm = pageVM;
        // The returned task is not awaited, so the constructor returns before loading completes.
        _vm.Functions();
    }

    #region Events
    /// <summary>
    /// Returns null when the sender is not bindable or its BindingContext is not an
    /// AllCourseResponseDTO.
    /// </summary>
    private AllCourseResponseDTO? GetSelectedCourse(object sender)
    {
        var bindable = sender as BindableObject;
        if (bindable != null)
        {
            return bindable.BindingContext as AllCourseResponseDTO;
        }
        return null;
    }
    private async void CourseTapped(object sender, TappedEventArgs e)
    {
        try
        {
            if (sender is VisualElement v)
            {
                // Disabling the tapped element blocks repeat taps during navigation; the finally
                // block re-enables it even after a failure.
                v.IsEnabled = false;
                var selectedCourse = GetSelectedCourse(sender);
                // A course with Id 7 builds the route "CourseAvailPage?CourseId=7".
                if (selectedCourse != null)
                    await Shell.Current.GoToAsync($"{nameof(Views.SubViews.CourseAvailPage)}?CourseId={selectedCourse.Id}", true);
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(HomePage), "Please try after sometime");
        }
        finally
        {
            if (sender is VisualElement v)
                v.IsEnabled = true;
        }
    }

    private void RefreshView_Refreshing(object sender, EventArgs e)
    {
        // The refresh indicator is cleared at once, not when the reload ends, and the reload runs
        // on the thread pool without being awaited.
        _vm.IsRefreshing = false;
        _ = Task.Run(async () => await _vm.Functions());
    }
    
    private async void GrowSeeAllTapped(object sender, TappedEventArgs e)
    {
        try
        {
            App.IsFromSearch = false;
            // The three see-all handlers differ only in which view model subscription they store.
            App.HomeSelectedSubscriptionPlan = _vm.GrowSubscription;
            await Shell.Current.GoToAsync(nameof(DashboardPage), true);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(HomePage), "Please try after sometime");
        }
    }

    private async void LearnSeeAllTapped(object sender, TappedEventArgs e)
    {
        try
        {
            App.IsFromSearch = false;
            App.HomeSelectedSubscriptionPlan = _vm.LearnSubscription;
            await Shell.Current.GoToAsync(nameof(DashboardPage), true);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(HomePage), "Please try after sometime");
        }
    }

    private async void FreeSeeAllTapped(object sender, TappedEventArgs e)
    {
        try
        {
            App.IsFromSearch = false;
            App.HomeSelectedSubscriptionPlan = _vm.FreeSubscription;
            await Shell.Current.GoToAsync(nameof(DashboardPage), true);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(HomePage), "Please try after sometime");
        }
    }

    private async void SearchBar_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            App.IsFromSearch = true;
            // A fresh plan with Id -1 and keyword "All" is built on each tap to stand for every
            // plan.
            App.HomeSelectedSubscriptionPlan = new HomeSubscriptionResponseDTO()
            {
                Id = -1,
                SubKeyWord = "All",
                IsSelected = false,
                Description = "All Subscription Plans"
            };
            await Shell.Current.GoToAsync(nameof(DashboardPage), true);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(HomePage), "Please try after sometime");
        }
    }
    #endregion
}
