using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Launcher.Models;

namespace Launcher.Converters
{
    public class CollaborationSectionVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values of 14 and above hide the collaboration section, and anything lower shows it.
            // A non-int value throws.
            if ((int)value >= 14)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
