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
            // Output types from STEREO_SBS_HALF on hide the collaboration section, and lower ones show it.
            // A non-int value throws.
            if ((int)value >= (int)Output_Type.STEREO_SBS_HALF)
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
