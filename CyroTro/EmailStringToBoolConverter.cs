/*
 * Converts a bound string to true only when it is non-null, not blank, and lacks the substring
 * "mailhost.example"; anything else gives false.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace CyroTro
{
    public class EmailStringToBoolConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String text = (String)value;
            
            // Trim makes whitespace-only text count as empty, and the substring test is ordinal
            // and case-sensitive.
            if (text != null && text.Trim().Length > 0 && !text.Contains("mailhost.example"))
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
