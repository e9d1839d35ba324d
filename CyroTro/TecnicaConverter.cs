/*
 * Maps a technique index to the text of the matching entry in EvaluationViewModel's
 * technique_options; negative indexes display "-".
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace CyroTro
{
    public class TecnicaConverter:IValueConverter
    {
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = (int)value;
            if (index<0)
                return "-";
            // A new view model is created on each call only to read the options, so the index must
            // stay below that list's count.
            EvaluationViewModel evaluationViewModel = new EvaluationViewModel();
            return evaluationViewModel.technique_options[index].text;
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
	    {
		    return null;
	    }
    }
}
