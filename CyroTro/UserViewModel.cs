/*
 * Wraps one UserDetail for binding and raises PropertyChanged named "UserDetail" when a different
 * object is assigned; UserInfoContentPage assigns it after installing the model as BindingContext.
 */
using System.ComponentModel;
namespace CyroTro
{
    public class UserViewModel:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
		UserDetail userDetail { get; set; }
		public UserDetail UserDetail
		{
			get { return userDetail; }
			set
			{
				if (userDetail != value)
				{
					userDetail = value;
					OnPropertyChanged("UserDetail");
				}
			}
		}
		/// <summary>
		/// Raises PropertyChanged with the given name; without subscribers it does nothing.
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
