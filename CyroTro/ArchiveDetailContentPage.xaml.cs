/*
 * Shows one archived evaluation fetched by its key, with its photos in a carousel and up to three
 * position dots. The constructor stores the key and binds an empty view model. Every time the page
 * appears, Dettaglio fetches the evaluation, swaps in a filled view model and then calls
 * InitCarousel, which rebuilds the Gallery collection the carousel is bound to. InitCarousel reads
 * the evaluation from BindingContext, so it must run after Dettaglio has replaced it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyroTro
{
    public partial class ArchiveDetailContentPage : ContentPage
    {
        /// <summary>
        /// Set once as the carousel source in the constructor, so it is cleared and refilled in
        /// place rather than replaced.
        /// </summary>
        private ObservableCollection<ImageHelper> Gallery { get; set; } = new ObservableCollection<ImageHelper>();

        /// <summary>
        /// Key of the evaluation to load; Dettaglio reads it on each appearance.
        /// </summary>
        public int pk;

        public ArchiveDetailContentPage(int pk_request)
        {
            InitializeComponent();

            pk = pk_request;

            NavigationPage.SetHasNavigationBar(this, false);

            // carico il viewmodel
            BindingContext = new EvaluationDetailViewModel();

            // aggiungo la gesture recognizer al tasto di uscita
            LeftBarButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Navigation.PopAsync(); }), NumberOfTapsRequired = 1 });

            // imposto la sorgente dati della carousel
            Carousel.ItemsSource = Gallery;
        }


        private void InitCarousel()
        {

            Gallery.Clear();

            EvaluationDetailViewModel eval = (EvaluationDetailViewModel)BindingContext;

            // A photo is added only when its field is non-null, so the gallery holds zero to three
            // items, in front, back, signature order.
            if (eval.Evaluation.photo_front != null)
            {
                Gallery.Add(new ImageHelper((string)eval.Evaluation.photo_front));
            }

            if (eval.Evaluation.photo_back != null)
            {
                Gallery.Add(new ImageHelper((string)eval.Evaluation.photo_back));
            }

            if (eval.Evaluation.photo_signature != null)
            {
                Gallery.Add(new ImageHelper((string)eval.Evaluation.photo_signature));
            }

            // Dots are hidden first, then one is shown per gallery item by position. With only the
            // front and signature photos, Gallery has 2 items, so Dot1 and Dot2 show and Dot3
            // stays hidden; dots track carousel positions, not photo kinds.
            Dot1.IsVisible = false;
            Dot2.IsVisible = false;
            Dot3.IsVisible = false;

            // solo se ci sono immagini, faccio vedere la carousel
            for (int index = 0; index < Gallery.Count(); index++)
            {
                if (index == 0)
                {
                    Dot1.IsVisible = true;
                }

                if (index == 1)
                {
                    Dot2.IsVisible = true;
                }

                if (index == 2)
                {
                    Dot3.IsVisible = true;
                }
            }


            Carousel.CurrentItemChanged += (sender, args) =>
            {
                // All three dots are reset to one glyph, and only the dot matching
                // Carousel.Position gets the other, so positions 0 to 2 each mark a single dot.
                Dot1.Text = "\uf10c";
                Dot2.Text = "\uf10c";
                Dot3.Text = "\uf10c";

                if (Carousel.Position == 0)
                {
                    Dot1.Text = "\uf192";
                }

                if (Carousel.Position == 1)
                {
                    Dot2.Text = "\uf192";
                }

                if (Carousel.Position == 2)
                {
                    Dot3.Text = "\uf192";
                }
            };
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so coming back to this page fetches the evaluation again
            // and rebuilds the carousel.
            Dettaglio();

        }

        private async void Dettaglio()
        {
            // The overlay and spinner cover the page while the network call is awaited and are
            // hidden only after the carousel is built.
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;

            //  Carico il dettaglio della valutazione
            Evaluation evaluation = await NetworkManager.Instance.EvaluationDetail(pk);
            EvaluationDetailViewModel evaluationModel = new EvaluationDetailViewModel() { Evaluation = evaluation };

            BindingContext = evaluationModel;

            InitCarousel();

            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;



        }
    }
}
