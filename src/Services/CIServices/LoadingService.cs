using CommunityToolkit.Maui.Views;
using LorbeTo.Views.CustomControls;
using Mopups.Interfaces;
using Mopups.Services;

namespace LorbeTo.Services.CIServices;

/// <summary>
/// A single instance acts as the handle returned by Show; disposing it pops the top Mopups popup.
/// ShowPro returns a handle of its own, which closes the popup it showed.
/// </summary>
public class LoadingService : ILoadingService,IDisposable
{
    readonly IPopupNavigation navigation;
    public LoadingService()
    {
        navigation = MopupService.Instance;
    }

    /// <summary>
    /// async void, so callers cannot await the pop; it pops whatever popup is on top, not one
    /// chosen popup.
    /// </summary>
    public async void Dispose()
    {
        await this.navigation.PopAsync(true);
    }

    public async Task<IDisposable> Show()
    {
        // Returns after the push animation completes; dispose the result to close the popup.
        await navigation.PushAsync(new LoadingPopup(), true);

        return this;
    }

    public async Task<IDisposable> ShowPro(Page page)
    {

        var loadingPopup = new LoadingPopupPro();
        // Shown through CommunityToolkit, not Mopups, so Dispose's Mopups pop does not close this
        // popup; it is not awaited, as that wait ends only when the popup closes. The handle
        // returned closes it.
        page.ShowPopup(loadingPopup);

        return new PopupHandle(loadingPopup);
    }

    sealed class PopupHandle(Popup popup) : IDisposable
    {
        public void Dispose() => popup.Close();
    }

}
