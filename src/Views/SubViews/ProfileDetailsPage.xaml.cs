/*
 * Page whose XAML bindings resolve against the view model passed to its constructor.
 */
namespace LorbeTo.Views.SubViews;

using LorbeTo.ViewModels.SubViewModels;

public partial class ProfileDetailsPage : ContentPage
{
    private readonly ProfileDetailsPageVM _vM;
	public ProfileDetailsPage(ProfileDetailsPageVM vM)
	{
		InitializeComponent();
		// Field and binding context share one instance.
		BindingContext = _vM = vM;
	}
}
