/*
 * A reusable page header that shows a title, opens the Shell flyout through a command, and routes
 * to the profile or home page when its icons are tapped. Title changes are pushed straight into
 * the PageTitle label, and navigation errors go to a shared handler that shows a message.
 */
using System.Windows.Input;

namespace LorbeTo.Views.CustomControls;

public partial class CommonNavPageHeader : ContentView
{

    public static readonly BindableProperty TitleProperty = BindableProperty.Create(
        nameof(Title),
        typeof(string),
        typeof(CommonNavPageHeader),
        propertyChanged: OnTitleChanged);


    public ICommand FlyoutCommand { get; }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public CommonNavPageHeader()
	{
		InitializeComponent();

        FlyoutCommand = new Command(() =>
        {
            Shell.Current.FlyoutIsPresented = true;
        });

        // Binding to itself lets the header's XAML bind to FlyoutCommand on this control instead
        // of on the hosting page's view model.
        BindingContext = this;


    }

    private static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var header = (CommonNavPageHeader)bindable;
        header.PageTitle.Text = (string)newValue;
    }

    /// <summary>
    /// Async void event handler, so the catch keeps navigation exceptions from escaping where
    /// nothing awaits them.
    /// </summary>
    private async void Profile_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // The "//" prefix makes this an absolute Shell route, replacing the current navigation
            // stack.
            await Shell.Current.GoToAsync("//ProfilePage");
        }
        catch (Exception ex)
        {

            await Helpers.CommonSettings.HandleExceptionAndShow(ex, "CommonNavPageHeader", "Please try after sometime");
        }
    }


    private async void AppIconTapped(object sender, TappedEventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("//HomePage");
        }
        catch (Exception ex)
        {

            await Helpers.CommonSettings.HandleExceptionAndShow(ex, "CommonNavPageHeader", "Please try after sometime");
        }
    }

}
