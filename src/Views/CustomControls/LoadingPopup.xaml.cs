/*
 * Popup page that does nothing beyond loading its XAML layout.
 */
using Mopups.Pages;
using Mopups.Services;

namespace LorbeTo.Views.CustomControls;

public partial class LoadingPopup : PopupPage
{
	public LoadingPopup()
	{
		InitializeComponent();
	}

}
