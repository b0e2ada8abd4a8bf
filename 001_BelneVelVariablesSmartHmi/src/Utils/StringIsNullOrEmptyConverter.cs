/*
 * Binding converter that returns true for null or an empty string, and false for any other string
 * or any non-string value.
 */
using System;
using System.Windows.Data;

namespace BelneVel.Variables.SmartHmi.Utils
{
    public class StringIsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return true;

            if (value is string)
                return string.IsNullOrEmpty(value as string);

            // A non-string value, for example a number, is treated as present and gives false.
            return false;
    }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
