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
    private void Start_Clicked(object sender, EventArgs e)
    {
    }
}
