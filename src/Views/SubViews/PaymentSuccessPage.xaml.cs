/*
 * Once payment succeeds, the button pops this page and then opens either the course recorded
 * before subscribing or the profile tab, with navigation errors passed to a shared handler.
 */
using LorbeTo.Helpers;
using System;
using System.Linq;

namespace LorbeTo.Views.SubViews;

public partial class PaymentSuccessPage : ContentPage
{
	public PaymentSuccessPage()
	{
		InitializeComponent();
	}


    private async void ContinueWatching_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Read before popping; a value of zero or below routes to the profile instead.
            int courseIdToOpen = App.SubscriptionClickedCourseId;

            // Remove this page from the stack first
            await Shell.Current.Navigation.PopAsync(animated:true);


            if (courseIdToOpen > 0)
            {
                // Open the course that was clicked before subscribing
                await Shell.Current.GoToAsync(
                    $"{nameof(Views.SubViews.CourseAvailPage)}?CourseId={courseIdToOpen}",
                    animate: true);
            }
            else
            {
                // No specific course — go to profile
                await Shell.Current.GoToAsync("//ProfilePage", animate: true);
            }
        }
        catch (Exception ex)
        {
            // Failures from either navigation step end here.
            await CommonSettings.HandleExceptionAndShow(ex, "PaymentSuccessPage", "Please try after sometime");

        }

    }
}
