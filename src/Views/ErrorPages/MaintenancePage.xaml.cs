using LorbeTo.Models.ResponseModels.CommonModels;

namespace LorbeTo.Views.ErrorPages;

public partial class MaintenancePage : ContentPage
{
    /// <summary>
    /// Pushed by LoadingPageVM when the server reports 503. Retry pops it, and LoadingPage's
    /// OnNavigatedTo then runs the launch checks again.
    /// </summary>
    public MaintenancePage(ServerStatus serverStatus)
    {
        InitializeComponent();
        if (!string.IsNullOrWhiteSpace(serverStatus?.DescTittle))
            TitleLabel.Text = serverStatus.DescTittle;
        var message = string.IsNullOrWhiteSpace(serverStatus?.DescMessage) ? serverStatus?.StatusMessage : serverStatus.DescMessage;
        if (!string.IsNullOrWhiteSpace(message))
            MessageLabel.Text = message;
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
