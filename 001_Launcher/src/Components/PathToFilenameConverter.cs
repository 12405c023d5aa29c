/*
 * Value converter for one-way bindings that shows only the file-name part of a path; converting
 * back is not supported.
 */
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace Launcher.Components
{
    public class PathToFilenameConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // For example, C:\Tools\run.bat becomes run.bat; a value that is not a string fails
            // the cast.
            return Path.GetFileName((string)value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
