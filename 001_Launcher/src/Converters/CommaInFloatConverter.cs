/*
 * Converts a float to text with a dot decimal separator and back, accepting either a comma or a
 * dot when parsing what the user typed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Launcher.Models;

namespace Launcher.Converters
{
    internal class CommaInFloatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((float)value).ToString(CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value becomes an empty string, which fails to parse; "1,5" becomes "1.5" and
            // yields 1.5f.
            var str = value?.ToString()?.Replace(',', '.') ?? "";
            if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out var valueFloat))
            {
                return valueFloat;
            }

            // Unparsable text leaves the bound source value unchanged.
            return Binding.DoNothing;
        }
    }
}
