/*
 * Converts only from target to source: a selected ProductDescription becomes its Guid Id, a null
 * selection stays null, and the forward direction throws.
 */
using ObtaVio.Models;
using System;
using System.Windows.Data;

namespace ObtaVio.Sources.Dialogs
{
    public class DemoProductConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // Any non-null value must be a ProductDescription, or the cast throws.
            var p = (ProductDescription)value;
            return p.Id;
        }
    }
}
