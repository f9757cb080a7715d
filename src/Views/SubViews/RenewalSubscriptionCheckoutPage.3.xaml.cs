using System.Net.Http.Json;

using LorbeTo.CustomViews.PopupViews;
using LorbeTo.CustomViews.PopupViews.CustomAlert;
using LorbeTo.ExtensionCommand;
using LorbeTo.ExtentionMethod;
using LorbeTo.GlobalVariables;
using LorbeTo.Helpers.Constant;
using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Services.Interface;
using LorbeTo.ViewModels.SubViewModels;

namespace LorbeTo.Views.SubViews;

public partial class RenewalSubscriptionCheckoutPage : ContentPage
{
	/// <summary>
	/// Parameterless constructor; sets up no binding context or services here, so this page relies
	/// on the XAML or its caller for those.
	/// </summary>
	public RenewalSubscriptionCheckoutPage()
	{
		// Must run first, so that controls declared in the XAML exist before anything touches
		// them.
		InitializeComponent();
	}
}
