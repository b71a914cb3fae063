using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Shows true as the image the parameter names (a path inside this assembly, e.g.
    /// "Images/bookmarkitem.bmp") and false as no image.
    /// </summary>
    public class BooleanToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? new BitmapImage(new Uri("pack://application:,,,/LogViewer;component/" + parameter)) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
