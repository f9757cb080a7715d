using System.Globalization;

namespace LorbeTo.Converter
{
    public class NotificationTypeToBoolConverter : IValueConverter
    {

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Compares text forms, so an enum value matches a string parameter with the same name.
            // Both null gives true.
            return value?.ToString() == parameter?.ToString();
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
