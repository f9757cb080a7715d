using LorbeTo.Models.ServiceClientModels.CourseServices;
using LorbeTo.Views.ExtendedPages.BookmarkPage;
using LorbeTo.Views.ExtendedPages.CurriculumPages.CurriculumByCourse;
using LorbeTo.Views.ExtendedPages.CurriculumPages.MoreDetailsCurriculum;
using LorbeTo.Views.ExtendedPages.SubscriptionPages;
using LorbeTo.Views.ExtendedPages.SubscriptionPages.SeeThemAllSubscription;
using LorbeTo.Views.ExtendedPages.UsersPages.IntroductionSlide;
using CommunityToolkit.Mvvm.Input;
using FFImageLoading.Helpers;
using ApplicationModel = Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.ApplicationModel.Permissions;
using LorbeTo.Views.CustomControls;
using LorbeTo.ViewModels.MainViewModels;
using LorbeTo.Services.ServiceModels.CollectionsServices;
using LorbeTo.Extension.Localization;

namespace LorbeTo.Views.MainViews;

public partial class HomePage : ContentPage
{
    /// <summary>
    /// Typed as HomePageVM so the refresh handler can reach RefreshCommand; BindingContext holds
    /// the same instance.
    /// </summary>
    HomePageVM vm;
    public HomePage(HomePageVM viewModel)
    {
        InitializeComponent();
        vm = viewModel;
        BindingContext = viewModel;
    }
    #region Native App UI Életciklus
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Copied on every appearance, so a profile image changed on another page shows here when
        // the user comes back.
        vm.ShowProfile.ImageUrl = LorbeTo.Models.ServiceClientModels.UserServices.UserService.LoggedUser.ProfileImage;

        // Re-applied on appearing because pages pushed from here may hide the tab bar, and
        // returning does not undo that.
        Shell.SetTabBarIsVisible(this, true);
    }
    #endregion

    #region Native App UI Szint metódusok
    private async void GrowSeeAllTapped(object? sender, TappedEventArgs e)
    {
        // The page receives the translated title string, so the key passed here decides which
        // tier's full list opens.
        await Shell.Current.Navigation.PushAsync(new SubscriptionDetailList((string)AbitionsTranslation.Get("Subscriptions-GrowSubscription")));
    }
    private async void LearnSeeAllTapped(object? sender, TappedEventArgs e)
    {
        await Shell.Current.Navigation.PushAsync(new SubscriptionDetailList((string)AbitionsTranslation.Get("Subscriptions-LearnSubscription")));
    }
    private async void FreeSeeAllTapped(object? sender, TappedEventArgs e)
    {
        await Shell.Current.Navigation.PushAsync(new SubscriptionDetailList((string)AbitionsTranslation.Get("Subscriptions-FreeSubscription")));
    }

    private async void SearchBar_Tapped(object? sender, TappedEventArgs e)
    {
        await Shell.Current.Navigation.PushAsync(new SearchPages.SearchPage());
    }

    private void RefreshView_Refreshing(object? sender, EventArgs e)
    {
        // The sender is passed through as the command parameter; IsRefreshing is bound, so the
        // view model decides when the spinner stops.
        vm.RefreshCommand.Execute(sender);
    }
    #endregion
}
