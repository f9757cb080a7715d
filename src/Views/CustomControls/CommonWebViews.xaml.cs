/*
 * Page that loads the URL given to its constructor into its web view.
 */
namespace LorbeTo.Views.CustomControls;

public partial class CommonWebViews : ContentPage
{
	public CommonWebViews(string srcUrl)
	{
		InitializeComponent();
		webView.Source = srcUrl;
	}
}
