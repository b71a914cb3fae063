using System;
using System.Globalization;
using System.Windows.Data;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Shows a DateTime in a date picker, which takes a nullable date.
    /// </summary>
    public class DateTimeToDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? (DateTime?)date : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date : Binding.DoNothing;
        }
    }
}
