/*
 * Code-behind for a page that lists the student's subscriptions under Active and Expired tabs,
 * whose state lives as two flags on the view model. Tapping a row reads its
 * StudentSubscriptionResponseDTO from the tapped control and writes the chosen plan into static
 * App fields before the GoToAsync call. Those fields tell the next page what was picked. The next
 * page is the dashboard, the purchase page or the renewal page. Each handler catches exceptions
 * and shows a generic message through CommonSettings.
 */
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels.SubViewModels;
using LorbeTo.Views.MainViews;

namespace LorbeTo.Views.SubViews;

public partial class MySubscriptionPage : ContentPage
{
    readonly MySubscriptionPageVM _vM;

    public MySubscriptionPage(MySubscriptionPageVM vM)
	{
		InitializeComponent();

        BindingContext = _vM = vM;
    }

    private async void SubscribeNow_Clicked(object sender, EventArgs e)
    {
        try
        {
            // The tapped row's data is taken from the sender's BindingContext rather than from a
            // list selection.
            var selectedItem = GetSelectedItem(sender);

            // Null when the sender is not a BindableObject or its context is not a
            // StudentSubscriptionResponseDTO, so the tap is ignored.
            if (selectedItem is null)
                return;

            App.ClickedSubscriptionPlan = selectedItem.SubscriptionType ?? "Learn";
            // Popping this page first means the purchase page replaces it on the stack instead of
            // sitting above it.
            await Shell.Current.Navigation.PopAsync(true);
            await Shell.Current.GoToAsync(nameof(SubscriptionPage), true);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(MySubscriptionPage), "Please try after sometime");
        }
    }

    private async void SubscribeNowEmpty_Clicked(object sender, EventArgs e)
    {
        try
        {
            // The empty-list button always preselects the "Grow" plan.
            App.ClickedSubscriptionPlan = "Grow";
            await Shell.Current.Navigation.PopAsync(true);
            await Shell.Current.GoToAsync(nameof(SubscriptionPage), true);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(MySubscriptionPage), "Please try after sometime");
        }
    }

    private StudentSubscriptionResponseDTO? GetSelectedItem(object sender)
    {
        if (sender is BindableObject obj)
        {
            return obj.BindingContext as StudentSubscriptionResponseDTO;
        }
        return null;
    }
    private async void Subscription_Btn_Clicked(object sender, EventArgs e)
    {
        try
        {
            var selectedItem = GetSelectedItem(sender);

            if (selectedItem is null)
                return;
            // The checks run in order: IsActive beats IsExpired, which beats IsRenewable, and a
            // row with none of these flags does nothing.
            if (selectedItem.IsActive)
            {
                await Shell.Current.Navigation.PopAsync(true);               
                App.IsFromSearch = false;
                // The dashboard gets the row's id, type and description as a
                // HomeSubscriptionResponseDTO.
                App.HomeSelectedSubscriptionPlan = new HomeSubscriptionResponseDTO() { Id = selectedItem.Id, SubKeyWord = selectedItem.SubscriptionType, IsSelected = false ,Description = selectedItem.SubscriptionDesc};
                await Shell.Current.GoToAsync(nameof(DashboardPage), true);
            }
            else if(selectedItem.IsExpired)
            {
                App.ClickedSubscriptionPlan = selectedItem.SubscriptionType ?? "Learn";
                await Shell.Current.Navigation.PopAsync(true);
                await Shell.Current.GoToAsync(nameof(SubscriptionPage), true);
            }
            else if (selectedItem.IsRenewable)
            {
                App.ClickedSubscriptionPlan = selectedItem.SubscriptionType ?? "Learn";
                // An empty string is stored when the row has no guid.
                App.ExistingSubscriptionGuid = selectedItem.SubscriptionGuid ?? "";
                await Shell.Current.Navigation.PopAsync(true);
                await Shell.Current.GoToAsync(nameof(RenewalSubscriptionPage), true);
            }

        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(MySubscriptionPage), "Please try after sometime");
        }
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        // A purchase started from this list is for no course, so the success page must not open
        // one that was viewed earlier.
        App.SubscriptionClickedCourseId = 0;
        // Loading runs on a thread-pool task that is not awaited, so the page does not wait for it
        // to finish.
        Task.Run(async () =>
        {
            await _vM.Functions();
        });
    }

    private async void Active_Clicked(object sender, EventArgs e)
    {
        try
        {
            // A tap on the tab already shown returns early.
            if (_vM.IsActiveTab)
                return;
            _vM.IsActiveTab = true; 
            _vM.IsExpiredTab = false;
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(MySubscriptionPage), "Please try after sometime");
        }
    }

    private async void Expired_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (_vM.IsExpiredTab)
                return;
           
            // The two flags are set as opposites, so exactly one tab is marked after either
            // handler runs.
            _vM.IsExpiredTab = true; 
            _vM.IsActiveTab = false;
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(MySubscriptionPage), "Please try after sometime");
        }
    }
}
