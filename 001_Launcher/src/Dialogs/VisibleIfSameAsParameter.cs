/*
 * A one-way binding converter that shows an element only when the bound OutputOption's Index, as
 * text, matches the converter parameter as text. It hides the element in every other case.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Launcher.Models;

namespace Launcher.Dialogs
{
    public class VisibleIfSameAsParameter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            OutputOption output = value as OutputOption;
            // Example: Index 2 with parameter "2" gives Visible. A null value, or a value that is
            // not an OutputOption, gives null, which never equals the parameter's text, so the
            // result is Collapsed.
            if (output?.Index.ToString() == parameter.ToString())
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
