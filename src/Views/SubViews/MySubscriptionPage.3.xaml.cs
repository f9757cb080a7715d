using LorbeTo.Models.RequestModels;
using LorbeTo.Services.Interfaces;
using LorbeTo.ViewModels.SubViewModels;

namespace LorbeTo.Views.SubViews;

public partial class MySubscriptionPage : ContentPage
{
    private readonly MySubscriptionPageVM _viewModel;
    private readonly ISubscriptionService _subscriptionService;

    /// <summary>
    /// Both dependencies come from the caller, typically the MAUI service container.
    /// </summary>
    public MySubscriptionPage(MySubscriptionPageVM viewModel, ISubscriptionService subscriptionService)
    {
        InitializeComponent();
        // Bindings in the XAML resolve against this view model, so the page's tabs and loading
        // state read from the injected instance.
        BindingContext = viewModel;
        _viewModel = viewModel;
        _subscriptionService = subscriptionService;
    }
}
