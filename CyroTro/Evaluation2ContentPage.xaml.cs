/*
 * Drives one step of an evaluation form, where every control reads and writes the shared
 * Global.Instance.currentUser.request. Most pickers, the numeric entries and the tappable source
 * and certification toggles re-run CheckRequiredFields after each change. That check strips
 * non-digits from the numeric entries and decides whether the continue tap is armed and which
 * color the button gets. The request's photos are shown in a carousel with up to three position
 * dots. InitializeComponent must run before the visibility checks, and grContinua must exist
 * before any handler calls the check.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Text.RegularExpressions;

namespace CyroTro
{
    public partial class Evaluation2ContentPage : ContentPage
    {
        /// <summary>
        /// Held as a field so CheckRequiredFields can change its tap count: 1 when the form is
        /// complete, 0 when it is not.
        /// </summary>
        TapGestureRecognizer grContinua;

        public Evaluation2ContentPage()
        {
            InitializeComponent();

            // A null sender and args set the starting visibility of Profondita and Tiratura from
            // the request before any picker changes; these helpers read Global directly, so they
            // do not need BindingContext yet.
            CheckScultura(null, null);
            CheckTiratura(null, null);

            BindingContext = Global.Instance.currentUser.request;

            NavigationPage.SetHasNavigationBar(this, false);

            IndietroButton.Clicked += (sender, e) =>
            {
                Navigation.PopAsync();
            };

            RightBarButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Navigation.PopModalAsync();
                }),
                NumberOfTapsRequired = 1
            });

            grContinua = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Re-validates at tap time, so an incomplete form never pushes the next page
                    // even if the tap still reaches this command.
                    if (!CheckRequiredFields(null, null))
                        return;
                    Navigation.PushAsync(new Evaluation3ContentPage());
                }),
                NumberOfTapsRequired = 1
            };
            ContinuaButton.GestureRecognizers.Add(grContinua);

            // Both handlers run on each technique change: one refreshes the continue state, the
            // other shows or hides Profondita.
            Tecnica.SelectedIndexChanged += DoCheckRequiredFields;
            Tecnica.SelectedIndexChanged += CheckScultura;
            
            // The entries go through DoCheckRequiredFields so the Entry arrives as sender, which
            // turns on the digit filter in CheckRequiredFields.
            Base.TextChanged += DoCheckRequiredFields;
            Altezza.TextChanged += DoCheckRequiredFields;
            Profondita.TextChanged += DoCheckRequiredFields;

            Condizioni.SelectedIndexChanged += DoCheckRequiredFields;

            Tipo.SelectedIndexChanged += DoCheckRequiredFields;
            Tipo.SelectedIndexChanged += CheckTiratura;

            Catalogato.SelectedIndexChanged += DoCheckRequiredFields;

            Anno.TextChanged += DoCheckRequiredFields;

            SourceGallerie.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Each toggle flips its flag on the shared request and then re-checks with a
                    // null sender, which skips the digit filter.
                    Global.Instance.currentUser.request.SourceGallerie.selected = !Global.Instance.currentUser.request.SourceGallerie.selected;
                    DoCheckRequiredFields(null, null);
                }),
                NumberOfTapsRequired = 1
            });

            SourcePrivati.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Global.Instance.currentUser.request.SourcePrivati.selected = !Global.Instance.currentUser.request.SourcePrivati.selected;
                    DoCheckRequiredFields(null, null);
                }),
                NumberOfTapsRequired = 1
            });

            SourceArtisti.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Global.Instance.currentUser.request.SourceArtisti.selected = !Global.Instance.currentUser.request.SourceArtisti.selected;
                    DoCheckRequiredFields(null, null);
                }),
                NumberOfTapsRequired = 1
            });

            SourceCollezioni.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Global.Instance.currentUser.request.SourceCollezioni.selected = !Global.Instance.currentUser.request.SourceCollezioni.selected;
                    DoCheckRequiredFields(null, null);
                }),
                NumberOfTapsRequired = 1
            });

            InitCarousel();

            CertificationGalleria.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Global.Instance.currentUser.request.CertificationGalleria.selected = !Global.Instance.currentUser.request.CertificationGalleria.selected;
                    DoCheckRequiredFields(null, null);
                }),
                NumberOfTapsRequired = 1
            });

            CertificationAutentica.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Global.Instance.currentUser.request.CertificationAutentica.selected = !Global.Instance.currentUser.request.CertificationAutentica.selected;
                    DoCheckRequiredFields(null, null);
                }),
                NumberOfTapsRequired = 1
            });

            CertificationFondazione.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Global.Instance.currentUser.request.CertificationFondazione.selected = !Global.Instance.currentUser.request.CertificationFondazione.selected;
                    DoCheckRequiredFields(null, null);
                }),
                NumberOfTapsRequired = 1
            });

            CertificationNessuna.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Global.Instance.currentUser.request.CertificationNessuna.selected = !Global.Instance.currentUser.request.CertificationNessuna.selected;
                    DoCheckRequiredFields(null, null);
                }),
                NumberOfTapsRequired = 1
            });
        }

        ObservableCollection<ImageHelper> Gallery { get; set; }

        /// <summary>
        /// Rebuilds the gallery from up to three photos, in front, back, signature order, casting
        /// each to StreamImageSource. A missing photo is skipped and later ones move up: with no
        /// front photo, the back photo sits at position 0.
        /// </summary>
        void InitCarousel()
        {
            Gallery = new ObservableCollection<ImageHelper>();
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

            Dot1.IsVisible = false;
            Dot2.IsVisible = false;
            Dot3.IsVisible = false;

            // Shows one dot per image, up to three; with two images only Dot1 and Dot2 become
            // visible.
            for (int i = 0; i < Gallery.Count(); i++)
            {
                if (i==0) Dot1.IsVisible = true;
                if (i == 1) Dot2.IsVisible = true;
                if (i == 2) Dot3.IsVisible = true;
            }

            // Resets every dot to the first glyph, then gives the dot that matches
            // Carousel.Position the second glyph; positions beyond 2 leave all dots unmarked.
            Carousel.CurrentItemChanged += (object sender, CurrentItemChangedEventArgs args) =>
            {
                Dot1.Text = "\uF10C";
                Dot2.Text = "\uF10C";
                Dot3.Text = "\uF10C";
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
        /// Pushes the next page without the completeness check that the tap command applies.
        /// </summary>
        private void ContinuaButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Evaluation3ContentPage());
        }

        private void IndietroButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void RightBarButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Re-runs the check with a null sender so the button color and tap count follow the
        /// current request when the page shows again, for example after returning from the next
        /// step.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CheckRequiredFields(null, null);
        }

        /// <summary>
        /// Depth is shown only when request.IsScultura reports a sculpture.
        /// </summary>
        void CheckScultura(object sender, EventArgs e)
        {
			if (Global.Instance.currentUser.request.IsScultura())
			{
                Profondita.IsVisible = true;
			}
			else
			{
                Profondita.IsVisible = false;
			}
        }

        /// <summary>
        /// Tiratura visibility follows request.HasTiratura and is refreshed only when Tipo changes,
        /// besides the initial call.
        /// </summary>
        void CheckTiratura(object sender, EventArgs e)
        {
            if (Global.Instance.currentUser.request.HasTiratura())
            {
                Tiratura.IsVisible = true;
            }
            else
            {
                Tiratura.IsVisible = false;
            }
        }

        /// <summary>
        /// Event handlers must return void, so this wrapper discards the bool that
        /// CheckRequiredFields returns.
        /// </summary>
        void DoCheckRequiredFields(object sender, EventArgs e)
        {
            CheckRequiredFields(sender, e);
        }

        bool CheckRequiredFields(object sender, EventArgs e)
        {
            // For the four numeric entries, text that is not all digits is replaced with its
            // digits only, so "12a3" becomes "123". Empty text fails the pattern and is replaced
            // with an empty string. Assigning Text raises TextChanged again, and the cleaned value
            // then passes the pattern.
            if (sender == Base || sender == Altezza || sender == Profondita || sender == Anno)
            {
                TextChangedEventArgs eventArgs = e as TextChangedEventArgs;
                if (!Regex.IsMatch(eventArgs.NewTextValue,
                              @"^[0-9]+$", RegexOptions.CultureInvariant))
                {
                    (sender as Entry).Text = Regex.Replace(eventArgs.NewTextValue, "[^0-9]", string.Empty);
                }
            }

            // The form counts as complete when Technique, Condition, Tipo and Catalogato are not
            // -1, Base_Artwork and Height_Artwork are non-null, and at least one source and one
            // certification are selected. Profondita and Anno trigger this check but are not
            // required by it.
            var request = Global.Instance.currentUser.request;
            if (request.Technique != -1 &&
                request.Base_Artwork != null &&
                request.Height_Artwork != null &&
                (request.SourceArtisti.selected || request.SourcePrivati.selected || request.SourceGallerie.selected || request.SourceCollezioni.selected) &&
                (request.CertificationGalleria.selected || request.CertificationAutentica.selected || request.CertificationFondazione.selected || request.CertificationNessuna.selected) &&
                request.Condition != -1 &&
                request.Tipo != -1 &&
                request.Catalogato != -1
                )
            {
                // On a complete form the tap is armed with one tap and the button turns red;
                // otherwise the tap count drops to 0 and the button turns gray.
                grContinua.NumberOfTapsRequired = 1;
                ContinuaButton.BackgroundColor = Color.FromHex("#D9534F");
                return true;
            }

            grContinua.NumberOfTapsRequired = 0;
            ContinuaButton.BackgroundColor = Color.FromHex("#95989a");
            return false;
        }
    }

    /// <summary>
    /// Carries one carousel image, given either as a stream source or as a url string; neither
    /// constructor sets index.
    /// </summary>
    public class ImageHelper
    {
        public StreamImageSource ImageStream { get; set; }
        public int index { get; set; }
        public string url { get; set; }

        public ImageHelper(StreamImageSource img)
        {
            ImageStream = img;
        }

        public ImageHelper(string img)
        {
            url = img;
        }
    }
}
