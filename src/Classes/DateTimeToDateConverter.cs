using System;
using System.Globalization;
using System.Windows.Data;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Shows the date part of a DateTime in a date picker, which takes a nullable date;
    /// DateTime.MinValue (no file yet) shows no date.
    /// </summary>
    public class DateTimeToDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date && date != DateTime.MinValue ? (DateTime?)date.Date : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date : Binding.DoNothing;
        }
    }
}
