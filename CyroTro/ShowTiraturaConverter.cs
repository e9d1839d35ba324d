/*
 * Maps a bound integer to a boolean: zero yields false, every other value yields true; ConvertBack
 * returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace CyroTro
{
    public class ShowTiraturaConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{

			// Throws if value is null or not a boxed int.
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
