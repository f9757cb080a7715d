using Microsoft.Maui.Graphics;

namespace LorbeTo.Converters
{
    public class BoolToColorConverter : IValueConverter
    {
        /// <summary>
        /// The parameter selects the palette. A missing or unknown parameter yields Transparent.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter?.ToString() == "SizeChecked")
            {
                if (value is bool isChecked)
                {
                    return isChecked ? Colors.Black : Colors.LightGray;
                }

                return Colors.Transparent;
            }
            else if (parameter?.ToString() == "CouponApplied")
            {
                // A non-bool value falls back to Black, the same as false, unlike SizeChecked,
                // which falls back to Transparent.
                if (value is bool isChecked)
                {
                    return isChecked ? Colors.Green : Colors.Black;
                }

                return Colors.Black;
            }

            return Colors.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
