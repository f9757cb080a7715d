namespace LorbeTo.Views.SubViews;

public partial class CourseNotAvailPage : ContentPage
{
    /// <summary>
    /// Held so handlers can reach the view model later; it is also the page's BindingContext.
    /// </summary>
    private readonly ViewModels.SubViewModels.CourseNotAvailPageVM _vm;
    public CourseNotAvailPage(ViewModels.SubViewModels.CourseNotAvailPageVM vm)
    {
        InitializeComponent();
        // Set after InitializeComponent so the compiled x:DataType bindings resolve against this
        // view model.
        BindingContext = _vm = vm;
    }
    private async void Start_Clicked(object sender, EventArgs e)
    {
        try {
            // The course is not open to the student yet, so Start leads to its plan's
            // subscription, as the course page's Subscribe does.
            App.ClickedSubscriptionPlan = _vm.SText;
            App.SubscriptionClickedCourseId = Convert.ToInt32(_vm.CourseId.Trim());
            await Shell.Current.GoToAsync("SubscriptionPage", true);
        } catch (Exception ex) {
            await Helpers.CommonSettings.HandleExceptionAndShow(ex, "CourseNotAvailPage", "Please try after sometime");
        }
    }
}
