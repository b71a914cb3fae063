using System;
using System.Globalization;
using System.Windows.Data;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Shows a severity code (bit flags) as its severity icon.
    /// </summary>
    public class SeverityImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is uint severity ? SeverityIcons.GetIconImage(severity) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
