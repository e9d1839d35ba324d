/*
 * Searches places by text and writes the main text of the tapped result into the parent sign-up
 * page's citta field before closing. A search runs when the search bar is submitted, and clearing
 * the text empties the list.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyroTro
{
    public partial class CityContentPage : ContentPage
    {
        private ObservableCollection<Prediction> places;

        /// <summary>
        /// The opener must set this before a result is tapped, because the tap handler writes the
        /// chosen city into it.
        /// </summary>
        public SignUpContentPage parent;

        public CityContentPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            //  Aggiungo la gesture recognizer per il bottone indietro
            LeftBarButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Navigation.PopAsync(); }), NumberOfTapsRequired = 1 });

            MainListView.ItemTapped += MainListView_ItemTapped;
            // The selection is cleared right away, so rows do not stay highlighted and the same
            // row can be selected again.
            MainListView.ItemSelected += (sender, e) => { var item = (ListView)sender; item.SelectedItem = null; };
            Cerca.SearchCommand = new Command(() => { CitySearch(); });

            Cerca.TextChanged += (sender, e) =>
            {
                // Text made only of whitespace counts as empty, so the list is swapped for a new
                // empty collection.
                if (Cerca.Text.Trim() == "")
                {
                    places = new ObservableCollection<Prediction>();
                    MainListView.ItemsSource = places;
                }

            };
        }

        private void MainListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (Prediction)e.Item;
            // Predictions without structured formatting are ignored, and the page stays open.
            if (item.structured_formatting != null)
            {
                parent.citta = item.structured_formatting.main_text;
                Navigation.PopAsync();
            }
        }


        private async void CitySearch()
        {
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;


            //  Carico la lista dalle API
            GooglePlace googlePlace = await NetworkManager.Instance.GooglePlace(Cerca.Text);
            // When the lookup returns null, the previous list stays on screen unchanged.
            if (googlePlace != null)
            {
                places = new ObservableCollection<Prediction>(googlePlace.predictions);

                MainListView.ItemsSource = places;
            }

            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }
    }
}
