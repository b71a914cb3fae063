using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Rendario.Infra.LogReader;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Gives a message row the look its parameter names: Foreground and SelectedForeground (fatal
    /// and error red, warning dark orange, else black; a selected row only gets a border),
    /// FontWeight (bold for fatal), Background (transparent), EvenBackground (white) or
    /// OddBackground (light grey).
    /// </summary>
    public class LogMessageBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            uint severity = (value as VirtualMessage)?.Data?.SeverityCode ?? 0;
            switch (parameter as string)
            {
                case "Foreground":
                case "SelectedForeground":
                    return (severity & 12u) != 0 ? Brushes.Red : (severity & 2u) != 0 ? Brushes.DarkOrange : Brushes.Black;
                case "FontWeight":
                    return (severity & 8u) != 0 ? FontWeights.Bold : FontWeights.Normal;
                case "EvenBackground":
                    return Brushes.White;
                case "OddBackground":
                    return Brushes.WhiteSmoke;
                default:
                    return Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
