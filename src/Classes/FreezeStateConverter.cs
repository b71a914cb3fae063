/*
 * Turns a boolean freeze flag into a view caption for WPF bindings: false gives "File" and true
 * gives "Snapshot". Any other value, or a target type other than string, gives null, and
 * converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace Rendario.Infra.LogViewer.Classes
{
    public class FreezeStateConverter : IValueConverter
    {
        private static readonly string fileView = "File";
        private static readonly string snapshotView = "Snapshot";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value is bool) && (targetType == typeof(string)))
            {
                var isFreeze = (bool)value;
                return !isFreeze ? fileView : snapshotView;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
