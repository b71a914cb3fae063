using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace Rendario.Infra.LogViewer.Classes
{
	/// <summary>
	/// Value converter between @SolidColorBrush and @String.
	/// </summary>
	public class MyBrushConverter : IValueConverter
	{
		/// <summary>
		/// Brush converter to convert values of @SolidColorBrush to string or back. 
		/// </summary>
		private static BrushConverter bc;

		/// <summary>
		/// List of all brushes.
		/// </summary>
		static List<SolidColorBrush> brushesList;

		/// <summary>
		/// List of names of brushes.
		/// </summary>
		static List<string> brushesNames;

		/// <summary>
		/// A mapping between string values and brushes.
		/// </summary>
		static Dictionary<string, string> map;

		/// <summary>
		/// A list of brushes used.
		/// </summary>
		public static List<SolidColorBrush> BrushesList { get => brushesList; }

		/// <summary>
		/// Static constructor.
		/// </summary>
		static MyBrushConverter()
		{
			// initialize the brush converter and all brushes.
			bc = new BrushConverter();
			Type brushesType = typeof(Brushes);

			System.Reflection.PropertyInfo[] properties = brushesType.GetProperties(System.Reflection.BindingFlags.Static
														   | System.Reflection.BindingFlags.Public);
			// only use proper brushes.
			var sortedProperties = properties.Where(item => item.PropertyType == typeof(SolidColorBrush))
				.Select(item => item.Name)
				.OrderBy(item => item);
			// Names are sorted ordinally by default string comparison, so BrushesList keeps the
			// same alphabetical order on every run.
			brushesNames = sortedProperties.ToList();

			// create a mapping between the strings and colors to speed up conversion.
			map = new Dictionary<string, string>();
			foreach (string def in brushesNames)
			{
				SolidColorBrush br = bc.ConvertFromString(def) as SolidColorBrush;
				if (br is SolidColorBrush)
				{
					string tmp = br.ToString();
					// Several named brushes share one colour value; only the first name in sorted
					// order is kept for that value, so Convert always returns that name.
					if (!map.ContainsKey(tmp))
					{
						map.Add(tmp, def);
					}
				}
			}

			// BrushesList is built from the same sorted names, so its indices line up with
			// brushesNames.
			var brushesSorter = brushesNames.Select( item => bc.ConvertFromString(item) as SolidColorBrush);
			brushesList = brushesSorter.ToList();
		}

		/// <summary>
		/// Convert a color to string.
		/// </summary>
		/// <param name="value">The brush used.</param>
		/// <param name="targetType">The target type (ignored).</param>
		/// <param name="parameter">An optional parameter (ignored).</param>
		/// <param name="culture">The culture used (ignored).</param>
		/// <returns>The brush or null.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			SolidColorBrush brush = value as SolidColorBrush;
			string name = null;
			// A non-brush value or an unnamed colour falls back to the converter's hex text form.
			if ((brush == null) || !map.TryGetValue(brush.ToString(), out name))
			{
				return bc.ConvertToString(value);
			}

			return name;
		}

		/// <summary>
		/// Convert a string to a color.
		/// </summary>
		/// <param name="value">The string for the color.</param>
		/// <param name="targetType">The target type (ignored).</param>
		/// <param name="parameter">An optional parameter (ignored).</param>
		/// <param name="culture">The culture used (ignored).</param>
		/// <returns>The brush for the color or null.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return bc.ConvertFromString(value as string);
		}

		/// <summary>
		/// Convert a brush to create a string to save the brush used in an XML attribute.
		/// </summary>
		/// <param name="brush">The brush to convert.</param>
		/// <returns>The name of the brush.</returns>
		public static string Convert(SolidColorBrush brush)
		{
			string name = null;
			// Throws on a null brush because ToString is called before any check.
			if (!map.TryGetValue(brush.ToString(), out name))
			{
				return bc.ConvertToString(brush);
			}

			return name ?? string.Empty;
		}

		/// <summary>
		/// Convert back a string to a brush read from an XML attribute.
		/// </summary>
		/// <param name="value">The name of the brush loaded.</param>
		/// <returns>The brush to use.</returns>
		public static SolidColorBrush ConvertBack(string value)
		{
			// An empty or null attribute loads as white; an unknown name throws from the brush
			// converter.
			return string.IsNullOrEmpty(value) ? Brushes.White : bc.ConvertFromString(value) as SolidColorBrush;
		}
	}
}
