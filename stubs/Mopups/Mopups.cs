// Stand-in for the Mopups package (not served here): only the members LorbeTo uses; popup pages
// are kept in a stack of their own above the app, as Mopups draws them.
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

    /// <summary>
    /// Keeps the popup pages in a stack of their own, drawn above the app as Mopups does: they
    /// never enter the window's navigation, so the page below gets no navigation events.
    /// </summary>
    internal sealed class PopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_stack) _stack.Add(page);
            return Task.CompletedTask;
        }

        /// <summary>Pops the top popup page, if there is one.</summary>
        public Task PopAsync(bool animate = true)
        {
            lock (_stack)
                if (_stack.Count > 0) _stack.RemoveAt(_stack.Count - 1);
            return Task.CompletedTask;
        }
    }
}
