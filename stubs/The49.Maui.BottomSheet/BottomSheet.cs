// Stand-in for the The49.Maui.BottomSheet package (not served here): LorbeTo only calls UseBottomSheet
// and shows no bottom sheet, so there is nothing to set up.
using Microsoft.Maui.Hosting;

namespace The49.Maui.BottomSheet;

public static class MauiAppBuilderExtensions
{
    public static MauiAppBuilder UseBottomSheet(this MauiAppBuilder builder) => builder;
}
