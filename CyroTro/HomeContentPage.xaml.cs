/*
 * Drives the home screen: a list of artists that can be switched between two filters, header taps
 * that open other pages, and a header whose layout depends on whether a user is logged in. Each
 * time the page appears it checks stored credentials, may start a silent login, and then redraws
 * the header from Global.Instance. A successful Login stores the shared current user and detail
 * and calls OnAppearing again to redraw. If the App flagged a launch from a notification, Login
 * also opens the archive. Both filter loads fill the same bound collection and share one overlay,
 * so the isNew/isTop flags decide which result is kept.
 */
using System;

using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CyroTro
{
    public partial class HomeContentPage : ContentPage
    {
        /// <summary>
        /// isNew and isTop pick the active filter; each filter tap sets one true and the other
        /// false. Since isTop starts false, the first load is the newest-artists list.
        /// </summary>
        private bool isNew = true;
        private bool isTop;
        /// <summary>
        /// This collection is bound once as the list's ItemsSource, and each load refills it in
        /// place rather than replacing it, so the binding stays attached.
        /// </summary>
        private ObservableCollection<Artist> itemSource = new ObservableCollection<Artist>();
        public bool fromNotification = false;

        public HomeContentPage()
        {
            InitializeComponent();
            // This starts the first load with isNew true; the collection already exists from its
            // field initializer, so results land in it even though the binding is set on the next
            // line.
            StyleFilter();

            MainListView.ItemsSource = itemSource;

            NavigationPage.SetHasNavigationBar(this, false);

            Richiedi.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Navigation.PushModalAsync(new NavigationPage(new Evaluation1ContentPage()))), NumberOfTapsRequired = 1 });
            Archivio.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Navigation.PushModalAsync(new NavigationPage(new ArchiveContentPage(true)))), NumberOfTapsRequired = 1 });

            LeftBarButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Navigation.PushAsync(new SettingsContentPage())), NumberOfTapsRequired = 1 });
            RightBarButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Navigation.PushModalAsync(new NavigationPage(new TutorialCarouselPage()))), NumberOfTapsRequired = 1 });

            // The login section navigates only when nobody is logged in; once a user is set,
            // DrawHome also hides the section.
            SectionLogin.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
            {
                if (Global.Instance.currentUser == null)
                {
                    Navigation.PushAsync(new LoginContentPage());
                }
            }), NumberOfTapsRequired = 1 });

            ButtonFilterCerca.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => { await Navigation.PushAsync(new SearchContentPage()); }), NumberOfTapsRequired = 1 });

            ButtonFilterNuoviArtisti.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => {
                isNew = true;
                isTop = false;
                StyleFilter();
            }), NumberOfTapsRequired = 1 });

            ButtonFilterTopRated.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    isNew = false;
                    isTop = true;
                    StyleFilter();
                }),
                NumberOfTapsRequired = 1
            });

            MainListView.ItemTapped += MainListView_ItemTapped;

            // Clearing the selection right away keeps rows from staying highlighted. The row's
            // action comes from ItemTapped instead.
            MainListView.ItemSelected += (sender, e) =>
            {
                var listView = (ListView)sender;
                listView.SelectedItem = null;
            };
        }

        /// <summary>
        /// Returns true when stored credentials exist and nobody is logged in, meaning a login was
        /// started. Login is async void and not awaited, so true does not mean the login succeeded
        /// or finished. When the store is non-empty, it must hold "username" and "password" keys.
        /// </summary>
        public async Task<bool> CheckCredentials()
        {
            var storedCredentials = await SecuredDataProvider.Get();

            if (storedCredentials.Count > 0 && Global.Instance.currentUser ==  null)
            {
                var usr = storedCredentials["username"];
                var pwd = storedCredentials["password"];

                Login(usr, pwd);

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Shows the overlay while the network call runs. On success it calls OnAppearing, whose
        /// CheckCredentials now returns false because currentUser is set, so only DrawHome takes
        /// effect. If the returned user is null, the overlay is hidden and the page stays in its
        /// logged-out layout.
        /// </summary>
        async void Login(string usr, string pwd)
        {
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;

            var user = await NetworkManager.Instance.Login(usr, pwd);

            if (user != null)
            {
                Global.Instance.currentUser = user;
                Global.Instance.currentUserDetail = await NetworkManager.Instance.UserDetail(user.object_id);

                OnAppearing();

                var app = (App)Application.Current;

                if (app.fromNotification) {
                    app.fromNotification = false;
                    CheckNotification();
                }
                
            }

            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }
        
        /// <summary>
        /// Colours the chosen tab's label, shows its underline and starts that tab's load; if both
        /// flags are false, nothing changes and nothing loads.
        /// </summary>
        void StyleFilter()
        {
            if (isNew)
            {
                LabelNew.TextColor = Color.FromHex("#6bc1d5");
                UnderlineNew.IsVisible = true;

                LabelTop.TextColor = Color.FromHex("#95989a");
                UnderlineTop.IsVisible = false;

                ArtistLast();
            }
            else if (isTop) {
                LabelNew.TextColor = Color.FromHex("#95989a");
                UnderlineNew.IsVisible = false;

                LabelTop.TextColor = Color.FromHex("#6bc1d5");
                UnderlineTop.IsVisible = true;

                ArtistListTopRated();            
            }
        }

        /// <summary>
        /// Only the tapped artist's pk is handed to the profile page before it is pushed.
        /// </summary>
        void MainListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var artistProfilePage = new ArtistContentPage();
            var artist = (Artist)e.Item;
            artistProfilePage.pk = artist.pk;

            Navigation.PushAsync(artistProfilePage);
        }
        

        /// <summary>
        /// Runs on every appearance and is also called by Login. DrawHome runs after the
        /// credentials check, but a login started there finishes later and redraws through its own
        /// OnAppearing call.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await CheckCredentials();

            DrawHome();
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);
        }
        
        /// <summary>
        /// Pops at most one modal page, returns the navigation stack to its root, then opens the
        /// archive modally without animation and with startToEvaluate set to false.
        /// </summary>
        public async void CheckNotification()
        {
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync(false);
            }

            await Navigation.PopToRootAsync(false);
            
            var page = new ArchiveContentPage(startToEvaluate: false);

            Navigation.PushModalAsync(new NavigationPage(page), false);
        }

        void DrawHome()
        {
            try
            {
                // The logged-in branch shows the buttons section, the name, the avatar, the
                // settings button and the search filter, with 100 units of bottom padding; the
                // other branch hides them all, shows the login section and removes the padding.
                if (Global.Instance.currentUser != null)
                {
                    SectionButtons.IsVisible = true;
                    Container.Padding = new Thickness(0, 0, 0, 100);

                    SectionLogin.IsVisible = false;
                    SectionLogged.IsVisible = true;
                    LeftBarButton.IsVisible = true;
                    ButtonFilterCerca.IsVisible = true;

                    Nome.Text = Global.Instance.currentUserDetail.first_name + " " + Global.Instance.currentUserDetail.last_name;

                    // The rating box appears only for artists, and its text comes from the
                    // detail's CyroTro value.
                    if (Global.Instance.currentUserDetail.is_artist)
                    {
                        RatingBox.IsVisible = true;
                        RatingValue.Text = Global.Instance.currentUserDetail.CyroTro;
                    }
                    else
                    {
                        RatingBox.IsVisible = false;
                    }

                    Avatar.Source = Global.Instance.currentUserDetail.ArtistAvatarUriImageSource;
                }
                else
                {
                    SectionButtons.IsVisible = false;
                    Container.Padding = new Thickness(0, 0, 0, 0);

                    SectionLogin.IsVisible = true;
                    SectionLogged.IsVisible = false;
                    LeftBarButton.IsVisible = false;
                    ButtonFilterCerca.IsVisible = false;
                }
            }
            catch (Exception) {}
            
        }

        async void ArtistLast() {
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;

            var list = await NetworkManager.Instance.ArtistLast();

            // A result for a filter no longer chosen is dropped; the chosen filter's load hides the
            // overlay. A null result keeps the current list on screen rather than emptying it.
            if (!isNew)
                return;
            if (list != null)
            {
                // Clearing and then adding each artist one at a time raises one change
                // notification per item for the bound list.
                itemSource.Clear();

                foreach (var artist in list.results)
                {
                    itemSource.Add(artist);
                }
            }

            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }

        async void ArtistListTopRated()
        {
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;

            var list = await NetworkManager.Instance.ArtistListTopRated();

            // This is the same stale-result guard as in the newest-artists load, keyed on isTop
            // instead.
            if (!isTop)
                return;
            if (list != null) {
                itemSource.Clear();

                foreach (var artist in list.results)
                {
                    itemSource.Add(artist);
                }
            }

            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }
    }
}
