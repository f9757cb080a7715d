// Stand-in for the Mopups package (not served here): only the members LorbeTo uses, showing popup
// pages as MAUI modal pages on the app's window.
using Microsoft.Maui.Controls;
using Mopups.Pages;

namespace Mopups.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }
    }
}

namespace Mopups.Interfaces
{
    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Mopups.Services
{
    using Mopups.Interfaces;

    public static class MopupService
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();
    }

    /// <summary>Pushes and pops modal pages on the navigation of the app's first window.</summary>
    internal sealed class PopupNavigation : IPopupNavigation
    {
        static INavigation? Navigation => Application.Current?.Windows.FirstOrDefault()?.Page?.Navigation;

        public Task PushAsync(PopupPage page, bool animate = true) =>
            (Navigation ?? throw new InvalidOperationException("There is no window to show the popup on."))
                .PushModalAsync(page, animate);

        /// <summary>Pops the top modal page if it is a popup page; otherwise does nothing.</summary>
        public Task PopAsync(bool animate = true)
        {
            var navigation = Navigation;
            return navigation?.ModalStack.LastOrDefault() is PopupPage
                ? navigation.PopModalAsync(animate)
                : Task.CompletedTask;
        }
    }
}
