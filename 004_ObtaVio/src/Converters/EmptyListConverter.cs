/*
 * Turns a bound list of strings into a visibility value, so an element shows only while the list
 * has entries; converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace ObtaVio.Converters
{
    class EmptyListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects the bound value to be a List<string>, or the cast throws; zero elements give
            // Collapsed, so the element also gives up its layout space.
            var stringList = (List<string>)value;
            return stringList.Count < 1 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
