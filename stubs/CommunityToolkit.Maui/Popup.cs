// Stand-in for the CommunityToolkit.Maui package (not served here): only the members LorbeTo uses,
// handing the work to MAUI's own controls. This file: Popup, shown as a modal ContentPage.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views
{
    /// <summary>
    /// A popup's content. It is a ContentView (so it has the bindable <c>Content</c>, its content
    /// property) and is shown by <see cref="PopupExtensions.ShowPopupAsync"/> inside a modal page.
    /// </summary>
    public class Popup : ContentView
    {
        public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
            BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

        public bool CanBeDismissedByTappingOutsideOfPopup
        {
            get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
            set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
        }

        internal Action<object?>? Closed { get; set; }

        /// <summary>Closes the popup; the pending ShowPopupAsync returns <paramref name="result"/>.</summary>
        public void Close(object? result = null) => Closed?.Invoke(result);
    }

    public static class PopupExtensions
    {
        /// <summary>Shows the popup and returns at once, without waiting for it to close.</summary>
        public static void ShowPopup(this Page page, Popup popup) => _ = page.ShowPopupAsync(popup);

        /// <summary>
        /// Pushes a modal ContentPage holding the popup; completes with the result given to
        /// <see cref="Popup.Close"/>, once that page has been popped.
        /// </summary>
        public static async Task<object?> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
        {
            var closed = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
            var host = new ContentPage { Content = popup };
            popup.Closed = result => closed.TrySetResult(result);
            using var registration = token.Register(() => closed.TrySetCanceled(token));

            await page.Navigation.PushModalAsync(host, false);
            try
            {
                return await closed.Task;
            }
            finally
            {
                popup.Closed = null;
                if (page.Navigation.ModalStack.LastOrDefault() == host)
                    await page.Navigation.PopModalAsync(false);
                host.Content = null;
            }
        }
    }
}
