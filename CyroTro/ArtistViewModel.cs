/*
 * Holds one Artist for data binding and raises PropertyChanged named "Artist" only when a
 * different value is assigned.
 */
using System.ComponentModel;
namespace CyroTro
{
	public class ArtistViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		private Artist artist;
		public Artist Artist
		{
			get { return artist; }
			set
			{
				// Assigning a value equal to the current one raises no notification.
				if (artist != value)
				{
					 artist = value;
					 if (PropertyChanged != null)
							{
								
								PropertyChanged(this, new PropertyChangedEventArgs("Artist"));
								 
							}
				}
			}
		}
		public ArtistViewModel()
		{
		}
	}
}
