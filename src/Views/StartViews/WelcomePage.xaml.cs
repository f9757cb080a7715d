/*
 * Code-behind page whose constructor just builds the layout defined in its XAML.
 */
namespace LorbeTo.Views.StartViews;

public partial class WelcomePage : ContentPage
{
	public WelcomePage()
	{
		InitializeComponent();
	}
}
