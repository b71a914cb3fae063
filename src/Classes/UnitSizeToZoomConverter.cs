using System;
using System.Globalization;
using System.Windows.Data;

namespace Rendario.Infra.LogViewer.Classes
{
	public class UnitSizeToZoomConverter : IValueConverter
	{
		// UnitSize = e^(0.0993542*Zoom)
		/// <summary>
		/// Convert a unit size to a zoom level.
		/// </summary>
		/// <param name="value">The unit size.</param>
		/// <param name="targetType">The target type (ignored).</param>
		/// <param name="parameter">The optional parameter (ignored).</param>
		/// <param name="culture">The culture used (ignored).</param>
		/// <returns>The zoom value.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a boxed double; an int or null throws here. A unit size of 0 gives
			// negative infinity.
			var UnitSize = (double)value;
			var a = 10.065;
			// 10.065 is roughly 1/0.0993542, so this is the inverse of ConvertBack; e.g. unit size
			// e gives zoom 10.065.
			var zoom = a * Math.Log(UnitSize, Math.E);
			return zoom;
		}

		/// <summary>
		/// Convert a zoom level to the unit size.
		/// </summary>
		/// <param name="value">The zoom value.</param>
		/// <param name="targetType">The target type (ignored).</param>
		/// <param name="parameter">The optional parameter (ignored).</param>
		/// <param name="culture">The culture used (ignored).</param>
		/// <returns>The unit size.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// value := Zoom
			var UnitSize = Math.Exp(0.0993542 * (double)value);
			// Zoom 0 gives unit size 1, and zoom 10.065 gives about e.
			return UnitSize;
		}
	}
}
