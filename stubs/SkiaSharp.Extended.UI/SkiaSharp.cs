// Stand-in for the SkiaSharp.Extended.UI and SkiaSharp.Views.Maui.Controls packages (not served here):
// only the members LorbeTo uses. The Lottie view keeps its settings and draws nothing.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Extended.UI.Controls
{
    /// <summary>Plays a Lottie animation on a phone; here it only holds its file name and repeat count.</summary>
    public class SKLottieView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(SKLottieView));

        public static readonly BindableProperty RepeatCountProperty =
            BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(SKLottieView), 0);

        /// <summary>The animation's file name, e.g. "apploader.json".</summary>
        public string? Source
        {
            get => (string?)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>How many times the animation repeats; -1 repeats forever.</summary>
        public int RepeatCount
        {
            get => (int)GetValue(RepeatCountProperty);
            set => SetValue(RepeatCountProperty, value);
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
    }
}
