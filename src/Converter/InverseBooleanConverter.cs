using System.Globalization;

namespace LorbeTo.Converter
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Value must be a bool; null or any other type makes the cast throw.
            return !(bool)value;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // The same inversion works in reverse, so two-way bindings round-trip.
            return !(bool)value;
        }
    }
}
