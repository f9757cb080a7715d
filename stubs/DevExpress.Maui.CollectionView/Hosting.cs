// Stand-in for the DevExpress.Maui packages (not served here): only the members LorbeTo uses.
// This file: app-builder set-up and the Mvvm ForEach helper; DXCollectionView.cs has the list control.
using Microsoft.Maui.Hosting;

namespace DevExpress.Maui
{
    public static class MauiAppBuilderExtensions
    {
        /// <summary>Nothing to set up here; the handler is registered by the app itself.</summary>
        public static MauiAppBuilder UseDevExpress(this MauiAppBuilder builder, bool useLocalization = false) => builder;

        public static MauiAppBuilder UseDevExpressControls(this MauiAppBuilder builder) => builder;

        public static MauiAppBuilder UseDevExpressCollectionView(this MauiAppBuilder builder) => builder;
    }
}

namespace DevExpress.Maui.Controls
{
    // Only here so that `using DevExpress.Maui.Controls;` names a namespace.
    internal static class NamespaceAnchor { }
}

namespace DevExpress.Maui.Core
{
    // Only here so that `using DevExpress.Maui.Core;` names a namespace.
    internal static class NamespaceAnchor { }
}

namespace DevExpress.Maui.Mvvm
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
