/*
 * Wraps one Evaluation for binding: the public Evaluation property stores into a private
 * auto-property and notifies through OnPropertyChanged only when the assigned object differs from
 * the held one.
 */
using System.ComponentModel;
namespace CyroTro
{
    public class EvaluationDetailViewModel:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
		
        Evaluation evaluation { get; set; }
        public Evaluation Evaluation
        {
            get { return evaluation; }
            set
            {
                if (evaluation != value)
                {
                    evaluation = value;
                    OnPropertyChanged("Evaluation");
                }
            }
        }

		/// <summary>
		/// Raises PropertyChanged with the given name; with no subscribers it does nothing.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
