using System;
using System.Linq;
using System.Globalization;

namespace Rendario.Infra.LogViewer.Classes
{
	/// <summary>
	/// Some helper method for some math operations.
	/// </summary>
	public static class MathUtil
	{
		/// <summary>
		/// Increment or decrement a number in a textbox, ensuring values remain in a specific range.
		/// </summary>
		/// <param name="num">The number as string.</param>
		/// <param name="minValue">The minimum.</param>
		/// <param name="maxVal">The maximum.</param>
		/// <param name="increment">Whether to increment or decrement.</param>
		/// <returns>The new value.</returns>
		public static int IncrementDecrementNumber(string num, int minValue, int maxVal, bool increment)
		{
			// best-effort mode: if we couldnt parse zero is used.
			int result = ValidateNumber(num, minValue, maxVal);

			if (increment)
			{
				// Stops at maxVal instead of wrapping; e.g. "9" with max 9 stays 9.
				result = Math.Min(result + 1, maxVal);
			}
			else
			{
				result = Math.Max(result - 1, minValue);
			}
			return result;
		}

		/// <summary>
		/// Validate the number.
		/// </summary>
		/// <param name="newNum">The proposed number as string.</param>
		/// <param name="minValue">The minimum value allowed.</param>
		/// <param name="maxValue">The maximum value allowed.</param>
		/// <returns>The valid value.</returns>
		public static int ValidateNumber(string newNum, int minValue, int maxValue)
		{
			// Unparsable text counts as 0, kept inside the range like any other number.
			if (!int.TryParse(newNum, out int number))
			{ return ValidateNumber(0, minValue, maxValue); }

			return ValidateNumber(number, minValue, maxValue);
		}

		/// <summary>
		/// Validate a number.
		/// </summary>
		/// <param name="newNum">The valid value.</param>
		/// <param name="minValue">The minimum value allowed.</param>
		/// <param name="maxValue">The maximum value allowed.</param>
		/// <returns>A valid number.</returns>
		public static int ValidateNumber(int newNum, int minValue, int maxValue)
		{
			// If minValue exceeds maxValue, maxValue wins because it is applied last.
			newNum = Math.Max(newNum, minValue);
			newNum = Math.Min(newNum, maxValue);
			return newNum;
		}

		/// <summary>
		/// Round a timestamp to nearest delta rounded-up date.
		/// </summary>
		/// <param name="dt">The time to round.</param>
		/// <param name="d">The delta to use.</param>
		/// <returns>A DateTime object.</returns>
		public static DateTime RoundUp(DateTime dt, TimeSpan d)
		{
			// Integer ceiling to a multiple of d; e.g. 10:07 with 5 minutes gives 10:10. A zero
			// span throws DivideByZeroException, and Kind is lost.
			return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks);
		}

		/// <summary>
		/// Parse a date string into valid dates.
		/// </summary>
		/// <param name="pattern">The pattern.</param>
		/// <param name="start">The start date for the pattern.</param>
		/// <param name="end">The end date for the pattern (dependent on the pattern, e.g. for 2014, Nov it will be Dec 1, 2013 etc.).</param>
		/// <returns>A value indicating whether the pattern could be converted.</returns>
		internal static bool ParseDate(string pattern, out DateTime start, out DateTime end)
		{
			// parse formats: yyyy, yyyy-MM, yyyy-MM-dd, yyyy-MM-dd HH, yyyy-MM-dd HH:mm, yyyy-MM-dd HH:mm:ss
			if (DateTime.TryParseExact(pattern, "yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
			{
				// End is exclusive: "2014" gives 2014-01-01 to 2015-01-01.
				end = start.AddYears(1);
			}
			else if (DateTime.TryParseExact(pattern, "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
			{
				end = start.AddMonths(1);
			}
			else if (DateTime.TryParseExact(pattern, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
			{
				end = start.AddDays(1);
			}
			else if (DateTime.TryParseExact(pattern, "yyyy-MM-dd HH", CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
			{
				end = start.AddHours(1);
			}
			else if (DateTime.TryParseExact(pattern, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
			{
				end = start.AddMinutes(1);
			}
			else if (DateTime.TryParseExact(pattern, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
			{
				end = start.AddSeconds(1);
			}
			else
			{
				// Formats are tried from coarsest to finest; anything else fails with start left
				// at its default.
				end = DateTime.MinValue;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Validate a date pattern.
		/// </summary>
		/// <param name="pattern">The pattern to check.</param>
		/// <returns>A value indicating whether the pattern is valid.</returns>
		internal static bool ValidateDate(string pattern)
		{
			DateTime first, second;
			if (ParseDate(pattern, out first, out second))
			{
				return true;
			}
			return false;
		}
	}
}
