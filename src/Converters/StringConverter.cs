namespace LorbeTo.Converters
{
    public class StringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter selects the mode. Any other parameter passes the value through
            // unchanged.
            if (parameter?.ToString() == "CouponApplied")
            {
                if (value is bool isSelected)
                {
                    return isSelected ? "Remove" : "Apply";
                }

                return "Apply";
            }
            else if (parameter?.ToString() == "FirstLetter")
            {
                if (value is string FirstName && !string.IsNullOrEmpty(FirstName))
                {
                    // Upper-cases using the current culture, e.g. "anna" gives "A".
                    return FirstName[0].ToString().ToUpper();
                }

                // A null, empty or non-string value shows this placeholder initial.
                return "U";
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
