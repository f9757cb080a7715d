/*
 * Shows the loading screen bound to its injected view model and, whenever navigation reaches the
 * page, starts the view model's startup work on the main thread.
 */
using CommunityToolkit.Maui.Views;
using LorbeTo.ViewModels.StartViewModels;


namespace LorbeTo.Views.StartViews;

public partial class LoadingPage : ContentPage
{
	public LoadingPage(LoadingPageVM lodingPageVM)
	{
		InitializeComponent();
        BindingContext = lodingPageVM;
    }
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        if (BindingContext is LoadingPageVM vm)
        {
            // Queuing the async call lets OnNavigatedTo return at once while the startup work runs
            // afterward.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await vm.StartFunctionAsync();
            });
        }
    }

}
