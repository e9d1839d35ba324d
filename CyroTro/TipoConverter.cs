using System;
using System.Globalization;
using Xamarin.Forms;
namespace CyroTro
{
    /// <summary>
    /// Maps an index to the text of the matching entry in EvaluationViewModel's tipo_options,
    /// returning "-" for negative indexes.
    /// </summary>
    public class TipoConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int index = (int)value;
			if (index < 0)
				return "-";
			// Constructed per call to read the list; the index must be below its count.
			EvaluationViewModel evaluationViewModel = new EvaluationViewModel();
			return evaluationViewModel.tipo_options[index].text;
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
