/*
 * Maps a condition index to the text of the matching entry in EvaluationViewModel's
 * condition_options, or to "-" when the index is negative; converting back yields null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace CyroTro
{
    public class CondizioniConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = (int)value;
            if (index < 0)
				return "-";
            // Built anew per conversion just to reach the option list; a non-negative index past
            // its end is not handled here.
            EvaluationViewModel evaluationViewModel = new EvaluationViewModel();
            return evaluationViewModel.condition_options[index].text;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
