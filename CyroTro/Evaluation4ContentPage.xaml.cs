/* EVALUATION 4 CONTENT PAGE */
/* ========================= */
/*   tapRightButton: Chiude la finestra modale e torna alla home page */
/*   tapValutaButton: Fa partire l'invio della richiesta di valutazione */

using System;
using System.Linq;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Connectivity;
using System.Collections.ObjectModel;

namespace CyroTro
{
    public partial class Evaluation4ContentPage : ContentPage
    {
        private ObservableCollection<ImageHelper> Gallery { get; set; }

        public Evaluation4ContentPage()
        {
            InitializeComponent();

            // Binds to the same shared request that Evaluation3ContentPage writes the artist into
            // and that the carousel below reads its photos from.
            BindingContext = Global.Instance.currentUser.request;
            NavigationPage.SetHasNavigationBar(this, false);

            // TAP BACK BUTTON
            IndietroButton.Clicked += (sender, e) =>
            {
                Navigation.PopAsync();
            };
            // TAP TOP RIGHT BUTTON
            RightBarButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    Navigation.PopModalAsync();
                })
            });
            // TAP VALUTA
            ValutaButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    // Valuta is async void, so the command returns as soon as Valuta reaches its
                    // first await, and the overlay it shows is the only busy signal.
                    Valuta();
                })
            });

            // INIT CAROUSEL
            InitCarousel();
        }

        /// <summary>
        /// Same gallery and dot logic as Evaluation3ContentPage. Photos are added in front, back,
        /// signature order, skipping nulls, and dots are indexed by carousel position, so with one
        /// photo only Dot1 shows.
        /// </summary>
        void InitCarousel()
        {
            Gallery = new ObservableCollection<ImageHelper> { };
            Carousel.ItemsSource = Gallery;

            if (Global.Instance.currentUser.request.Photo_Front != null)
            {
                ImageHelper front = new ImageHelper((StreamImageSource)Global.Instance.currentUser.request.Photo_Front);
                Gallery.Add(front);
            }
            if (Global.Instance.currentUser.request.Photo_Back != null)
            {
                ImageHelper back = new ImageHelper((StreamImageSource)Global.Instance.currentUser.request.Photo_Back);
                Gallery.Add(back);
            }
            if (Global.Instance.currentUser.request.Photo_Signature != null)
            {
                ImageHelper signature = new ImageHelper((StreamImageSource)Global.Instance.currentUser.request.Photo_Signature);
                Gallery.Add(signature);
            }

            Dot1.IsVisible = false; Dot2.IsVisible = false; Dot3.IsVisible = false;

            for (int i = 0; i < Gallery.Count(); i++)
            {
                if (i == 0)
                {
                    Dot1.IsVisible = true;
                }
                if (i == 1)
                {
                    Dot2.IsVisible = true;
                }
                if (i == 2)
                {
                    Dot3.IsVisible = true;
                }
            }

            Carousel.CurrentItemChanged += (sender, args) =>
            {
                Dot1.Text = "\uF10C"; Dot2.Text = "\uF10C"; Dot3.Text = "\uF10C";

                if (Carousel.Position == 0)
                {
                    Dot1.Text = "\uF192";
                }
                if (Carousel.Position == 1)
                {
                    Dot2.Text = "\uF192";
                }
                if (Carousel.Position == 2)
                {
                    Dot3.Text = "\uF192";
                }
            };
        }

        /// <summary>
        /// Shows the busy overlay, awaits NetworkManager.Instance.EvaluationRequest and reports the
        /// outcome. On true the modal stack is closed, preceded by a notice only when the request
        /// has no artist key. On false an error alert is shown and the page stays open.
        /// </summary>
        async void Valuta()
        {
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;

            if (await NetworkManager.Instance.EvaluationRequest())
            {
                // A null or empty Artist_Pk, as left by the unknown-artist option on
                // Evaluation3ContentPage, gets the pending-evaluation notice. With a key, the
                // modal closes without a message.
                if (String.IsNullOrEmpty(Global.Instance.currentUser.request.Artist_Pk))
                {
                    await DisplayAlert("Valutazione", "Valutazione in corso. Sarà avvisato appena possibile.", "OK");
                }
                await Navigation.PopModalAsync();
            }
            else
            {
                await DisplayAlert("Attenzione", "Errore", "OK");
            }

            // Runs on both paths after the alert or PopModalAsync has completed, so the overlay is
            // cleared even after the modal has closed.
            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }
    }
    
}
