using LorbeTo.Resources.Languages;

namespace LorbeTo.Extension.Localization
{
    /// <summary>
    /// XAML markup extension that reads a text by key from the app's language resources.
    /// </summary>
    [ContentProperty(nameof(Key))]
    [AcceptEmptyServiceProvider]
    public class LocalizationExtension : IMarkupExtension<string>
    {
        public string Key { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return AppResources.ResourceManager.GetString(Key) ?? Key;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
