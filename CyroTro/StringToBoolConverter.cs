/*
 * Converts a bound string to true when it holds at least one non-whitespace character, and to
 * false for null, empty or blank text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyroTro
{
	public class StringToBoolConverter : IValueConverter
	{

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A non-string value makes this cast throw, while null passes through as null.
			String text = (String)value;
			if (text != null && text.Trim().Length > 0)
				return true;
			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
