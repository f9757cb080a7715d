// Stand-in for the CommunityToolkit.Maui package (not served here): only the members LorbeTo uses,
// handing the work to MAUI's own controls. This file: app-builder and service registration, and snackbars.
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>Nothing to set up: popups and snackbars need no services here.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }

    public static class ServiceCollectionExtensions
    {
        /// <summary>Registers the page and its view model as singletons and the page's Shell route.</summary>
        public static IServiceCollection AddSingletonWithShellRoute<TView, TViewModel>(this IServiceCollection services, string route)
            where TView : NavigableElement
            where TViewModel : class, INotifyPropertyChanged
        {
            services.AddSingleton<TView>();
            services.AddSingleton<TViewModel>();
            Routing.RegisterRoute(route, typeof(TView));
            return services;
        }
    }
}

namespace CommunityToolkit.Maui.Core
{
    public interface ISnackbar
    {
        Task Show(CancellationToken token = default);
    }

    public class SnackbarOptions
    {
        public Color BackgroundColor { get; set; } = Colors.LightGray;
        public Color TextColor { get; set; } = Colors.Black;
        public Color ActionButtonTextColor { get; set; } = Colors.Black;
        public CornerRadius CornerRadius { get; set; } = new(4);
        public Microsoft.Maui.Font Font { get; set; } = Microsoft.Maui.Font.SystemFontOfSize(14);
        public Microsoft.Maui.Font ActionButtonFont { get; set; } = Microsoft.Maui.Font.SystemFontOfSize(14);
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    // Only here so that `using CommunityToolkit.Maui.Core.Extensions;` names a namespace.
    internal static class NamespaceAnchor { }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Snackbar : ISnackbar
    {
        Snackbar(string text) => Text = text;

        public string Text { get; }

        public static ISnackbar Make(string message, Action? action = null, string actionButtonText = "OK",
            TimeSpan? duration = null, SnackbarOptions? visualOptions = null, IView? anchor = null) => new Snackbar(message);

        /// <summary>There is no screen here: the line goes to standard output, where the phone stand-in shows it.</summary>
        public Task Show(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            Console.WriteLine($"SNACKBAR: {Text}");
            return Task.CompletedTask;
        }
    }
}
