/*
 * Page header control that shows a title, opens the Shell flyout, and navigates to the profile
 * page or back one page, passing navigation errors to CommonSettings.HandleExceptionAndShow. A
 * property-changed callback copies each new Title into the PageTitle label, and the control sets
 * itself as its own binding context.
 */
using System.Windows.Input;
using LorbeTo.Helpers;
using LorbeTo.Views.MainViews;

namespace LorbeTo.Views.CustomControls;

public partial class CommonSubPageHeader : ContentView
{
    public static readonly BindableProperty TitleProperty =
	BindableProperty.Create(nameof(Title), typeof(string), typeof(CommonNavPageHeader), null, BindingMode.TwoWay, propertyChanged: OnTitleChanged);

	public ICommand FlyoutCommand { get; }
    public string Title
	{
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
	}
	public CommonSubPageHeader()
	{
		InitializeComponent();

        FlyoutCommand = new Command(() =>
        {
            Shell.Current.FlyoutIsPresented = true;
        });

        // Makes bindings in this control's XAML resolve against its own properties instead of the
        // hosting page's context.
        BindingContext = this;
    }

    static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var currentControl = (CommonSubPageHeader)bindable;
        currentControl.PageTitle.Text = (string)newValue;
	}



    private async void Profile_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync(nameof(ProfilePage));
        }
        catch (Exception ee)
        {
            await CommonSettings.HandleExceptionAndShow(ee, "CommonNavPageHeader", "Please try after sometime");
        }
    }

    private async void Goback_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Removes the top page from the Shell navigation stack, animating the transition.
            await Shell.Current.Navigation.PopAsync(true);
        }
        catch (Exception ee)
        {
            await CommonSettings.HandleExceptionAndShow(ee, "CommonNavPageHeader", "Please try after sometime");
        }
    }
}
