/*
 * Converts an object to a requested type with '.' as the decimal separator regardless of the
 * current culture, so Cast<decimal>("12.5") gives 12.5.
 */
using System;
using System.Globalization;

namespace Commons
{
	public class ObjUtils
	{
		private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

		public static T Cast<T>(object value)
		{
			T cast;
			try
			{
				cast = (T)Convert.ChangeType(value, typeof(T), DecimalSeparatorFormat);
			}
			catch (InvalidCastException)
			{
				// Only InvalidCastException, such as from converting null to int, gives
				// default(T); a FormatException from text like "abc" still reaches the caller.
				cast = default(T);
			}
			return cast;
		}
	}
}
