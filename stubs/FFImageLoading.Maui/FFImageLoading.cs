// Stand-in for the FFImageLoading.Maui package (not served here): only the members LorbeTo uses,
// handing the work to MAUI's own Image (no caching of its own).
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace FFImageLoading.Maui
{
    public static class HostingExtensions
    {
        public static MauiAppBuilder UseFFImageLoading(this MauiAppBuilder builder) => builder;
    }

    public class CachedImage : Image
    {
    }

    /// <summary>A Border whose content is an Image showing <see cref="Source"/>.</summary>
    public class CachedImageView : Border
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source), typeof(ImageSource), typeof(CachedImageView),
            propertyChanged: (b, _, value) => ((CachedImageView)b).image.Source = (ImageSource?)value);

        readonly Image image = new();

        public CachedImageView() => Content = image;

        public ImageSource? Source
        {
            get => (ImageSource?)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
    }
}
