/*
 * Maps a bound integer to a boolean: zero gives false and any other value, negative included,
 * gives true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace CyroTro
{
    public class AnnoConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{

			// The cast throws unless value is a boxed int, so null is not accepted.
			int index = (int)value;
			if (index == 0)
				return false;
			return true;

		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
