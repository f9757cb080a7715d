namespace LorbeTo.Views.ErrorPages;

public partial class ErrorPage : ContentPage
{
    /// <summary>
    /// Pushed by LoadingPageVM when the launch checks fail. Retry pops it, and LoadingPage's
    /// OnNavigatedTo then runs the launch checks again.
    /// </summary>
    public ErrorPage()
    {
        InitializeComponent();
    }

    private async void Retry_Clicked(object sender, EventArgs e)
    {
        // Only while on top, so a second tap cannot pop the page the rerun checks push next.
        if (Navigation.NavigationStack.LastOrDefault() == this)
            await Navigation.PopAsync();
    }

    protected override bool OnBackButtonPressed()
    {
        // Back does what Retry does instead of leaving the app's launch page behind.
        Retry_Clicked(this, EventArgs.Empty);
        return true;
    }
}
