/*
 * Turns a bound boolean into one of two fixed glyph strings, the first for true and the second for
 * false; converting back returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace CyroTro
{
    public class BoolConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value makes this cast throw.
            if ((bool)value)
            {
                return "\uf046";
            }
            return "\uf096";
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
			return null; 
        }
    }
}
