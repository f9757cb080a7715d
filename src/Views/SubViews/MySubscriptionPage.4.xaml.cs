using CommunityToolkit.Maui.Views;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Services.Concrete;
using LorbeTo.Services.Interface;
using LorbeTo.Utils.Branch_IO;
using LorbeTo.Utils.Constants;
using LorbeTo.Utils.StaticClasses;
using LorbeTo.ViewModels;
using LorbeTo.Views.Popups;

namespace LorbeTo.Views.SubViews;

public partial class MySubscriptionPage : ContentPage
{
    MySubscriptionPageViewModel mySubscriptionPageViewModel;
    private StudentSubscriptionResponseDTO studentSubscriptionResponseDTOForSubProperty;
    private SubTeacherPageViewModel subTeacherPageViewModel;

    public MySubscriptionPage()
	{
		InitializeComponent();
        // The cast assumes the XAML sets BindingContext to a MySubscriptionPageViewModel; if it is
        // null, OnAppearing throws when it calls the view model.
        mySubscriptionPageViewModel = (MySubscriptionPageViewModel)BindingContext;
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();

        // Runs each time the page appears, so subscription status is reloaded on every return.
        await mySubscriptionPageViewModel.HandleProcessesForOnAppearing();
    }
}
