/*
 * Shows an element only for the IglooStereo output type, or, when the converter parameter is -1,
 * hides it only for that type.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Launcher.Models;

namespace Launcher.Converters
{
    public class IglooComponentVisibilityConverters : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null collapses the element even when the inverting parameter is given.
            if (value == null)
                return System.Windows.Visibility.Collapsed;

            Output_Type outputTypeValue = (Output_Type)value;

            // Parse the parameter as an integer (-1 inverts the result)
            int inverse = 0;
            if (parameter != null)
            {
                // A non-numeric parameter leaves inverse at 0, and any number other than -1 keeps
                // the normal mapping, so only exactly -1 inverts.
                int.TryParse(parameter.ToString(), out inverse);
            }

            bool isIgloo = outputTypeValue == Output_Type.IglooStereo;

            // If inverse is -1, return the opposite visibility
            if (inverse == -1)
            {
                return isIgloo ? Visibility.Collapsed : Visibility.Visible;
            }

            return isIgloo ? Visibility.Visible : Visibility.Collapsed;
        }
    
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
