using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace Rendario.Infra.LogViewer.Classes
{
	/// <summary>
	/// Converter between a @List of names as @String and a formatted name.
	/// </summary>
	public class CategoryNameConverter : IValueConverter
	{
		/// <summary>
		/// Convert List into a single simple name.
		/// </summary>
		/// <param name="value">A List of names.</param>
		/// <param name="targetType">The type converted to (ignored).</param>
		/// <param name="parameter">An optional parameter (ignored).</param>
		/// <param name="culture">The culture to use (ignored).</param>
		/// <returns>The string resulted.</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			StringBuilder sb = new StringBuilder();
			var names = (List<string>)value;
			// Last throws on an empty list, so the converter needs at least one name.
			var lastName = names.Last();
			foreach (var categoryname in names)
			{
				// SingleOrDefault throws if two categories share this name; when none matches it
				// yields null and the name is skipped.
				uint? key = LogReaderDataProvider.LoggingCategoryNames
					.Where(a => a.Value.Equals(categoryname))
					.Select(a => (uint?)a.Key)
					.SingleOrDefault();
				if (key.HasValue)
				{
					var str = CategoriesCollection.FormatCategoryNameWithSuffix(categoryname, key.Value);
					// Matches by value, not position, so a repeated last name also drops the
					// separator earlier; a skipped last name leaves a trailing ", ".
					if (lastName.Equals(categoryname))
					{
						sb.AppendFormat("{0}", str);
					}
					else
					{
						sb.AppendFormat("{0}, ", str);
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The converter does not implement this method, as it is not required.
		/// </summary>
		/// <param name="value">A string value.</param>
		/// <param name="targetType">The type (ignored).</param>
		/// <param name="parameter">An optional parameter (ignored).</param>
		/// <param name="culture">The culture used (ignored).</param>
		/// <returns>Nothing, an exception is thrown.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
