/*
 * Code-behind for a toolkit popup whose content is defined in XAML.
 */
using CommunityToolkit.Maui.Views;

namespace LorbeTo.Views.CustomControls;

public partial class LoadingPopupPro : Popup
{
    public LoadingPopupPro()
	{
		InitializeComponent();
    }
}
