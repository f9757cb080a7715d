using LorbeTo.Cores.Constants;
using LorbeTo.Cores.Services.Interfaces;
using LorbeTo.ViewModels.StartViewModels;
using LorbeTo.Views.MainViews;
using LorbeTo.LorbeTo.Cores.Constants;

namespace LorbeTo.Views.StartViews;

public partial class RegistrationPage : ContentPage
{
	public RegistrationPage()
	{
		// InitializeComponent loads the XAML controls, so it must run before any code in this
		// constructor touches them.
		InitializeComponent();
	}
}
