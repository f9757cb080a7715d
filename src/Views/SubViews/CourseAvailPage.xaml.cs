/*
 * Code-behind for a page bound to CourseAvailPageVM that handles a start tap and a subscribe tap,
 * each first storing the view model's course id as an integer in static App state. Start defers to
 * the view model to redirect; subscribe also stores the plan text and navigates. Errors go to a
 * shared handler.
 */
using DevExpress.Maui.CollectionView;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels;
using LorbeTo.ViewModels.SubViewModels;
using Microsoft.Maui.Graphics;
using SkiaSharp;

namespace LorbeTo.Views.SubViews;

public partial class CourseAvailPage : ContentPage
{
    private readonly CourseAvailPageVM _vm;
    public CourseAvailPage( CourseAvailPageVM vm)
	{
        InitializeComponent();
        // Field and BindingContext hold the same instance, so handlers read the values the
        // bindings show.
        BindingContext = _vm= vm;
    }



    #region  Private Methods
    private async void Start_Clicked( object sender, EventArgs e)
    {
        try {
            // A non-numeric id makes Convert.ToInt32 throw, and that exception is caught below.
            App.SubscriptionClickedCourseId=Convert.ToInt32(_vm.CourseId.Trim());
            await _vm.GetCourseLastViewedDetailsAndRedirect();
        } catch (Exception ex) {
            await CommonSettings.HandleExceptionAndShow(ex, "CourseAvailPage", "Please try after sometime");
        }    
    }

    private async void Subscribe_Clicked(object sender, EventArgs e)
    {
        try {
            App.ClickedSubscriptionPlan = _vm.SText;
            App.SubscriptionClickedCourseId=Convert.ToInt32(_vm.CourseId.Trim());
            // Both App values are set before navigating, so they are in place when the route
            // opens.
            await Shell.Current.GoToAsync("SubscriptionPage",true);
        } catch (Exception ex) {
            await CommonSettings.HandleExceptionAndShow(ex, "CourseAvailPage", "Please try after sometime");
        }
    }

    #endregion

}
