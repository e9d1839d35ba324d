/*
 * Signs a user in with email and password, and leads to sign-up, password recovery or a social
 * login page. CheckRequiredFields runs when the page appears and on every keystroke in either
 * field; it colours the Accedi button and sets the button's tap count. Login runs the same check
 * again before any request. A successful login stores the trimmed credentials, puts the user and
 * the fetched user detail on the shared Global instance, then pops the page. OnAppearing sends the
 * user on to sign-up while Instance.facebookProfile is set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static CyroTro.Global;

namespace CyroTro
{
    public partial class LoginContentPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so CheckRequiredFields can switch its tap count between 1 and 0.
        /// </summary>
        private TapGestureRecognizer grLogin;

        public LoginContentPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // gesture recognizer button
            Registrati.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Signup();
                }),
                NumberOfTapsRequired = 1
            });

            Recupera.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Recover();
                }),
                NumberOfTapsRequired = 1
            });

            // The social login page sets Global.facebookProfile, which OnAppearing then hands on to
            // sign-up.
            FacebookButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Navigation.PushAsync(new FacebookProfilePage());
                }),
                NumberOfTapsRequired = 1
            });

            LeftBarButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Navigation.PopAsync();
                }),
                NumberOfTapsRequired = 1
            });

            grLogin = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Login();
                }),
                NumberOfTapsRequired = 1
            };

            Accedi.GestureRecognizers.Add(grLogin);

            Email.TextChanged += DoCheckRequiredFields;
            Password.TextChanged += DoCheckRequiredFields;

        }

        protected override void OnAppearing()
        {
            // Runs every time the page shows, including on return from the pages it pushes, so the
            // button state and the profile check always use current values.
            CheckRequiredFields(null, null);
			if(Instance.facebookProfile != null)
			{
				Signup();
			}
        }

        async void Login()
        {
            // The guard is repeated here, so empty fields never reach the network whatever the tap
            // count is.
            if (!CheckRequiredFields(null, null)) return;

			ActivityIndicator.IsVisible = true;
			ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;

            User user = await NetworkManager.Instance.Login(Email.Text, Password.Text);
            // A null user is reported as wrong credentials, and the page stays open for another
            // try.
            if (user == null)
            {
                await DisplayAlert("Attenzione", "Username o Password errate", "OK");
            }
            else
            {
                SaveCredentials(user.object_id);
                Instance.currentUser = user;
                // The detail is awaited before the pop, so the page underneath finds both
                // currentUser and currentUserDetail already set.
                Instance.currentUserDetail = await NetworkManager.Instance.UserDetail(user.object_id);
                await Navigation.PopAsync(animated: false);
            }

			ActivityIndicator.IsVisible = false;
			ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }

        /// <summary>
        /// Adapter for TextChanged, which needs a void handler; it discards the bool that
        /// CheckRequiredFields returns.
        /// </summary>
        private void DoCheckRequiredFields(object sender, TextChangedEventArgs e)
        {
            CheckRequiredFields(null, null);
        }

        /// <summary>
        /// Returns true only when both fields are non-empty. Whitespace counts as text, so a
        /// password of two spaces passes here and is then trimmed in SaveCredentials.
        /// </summary>
        private bool CheckRequiredFields(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Email.Text)
                && !string.IsNullOrEmpty(Password.Text))
            {
                grLogin.NumberOfTapsRequired = 1;
                Accedi.BackgroundColor = Color.FromHex("#D9534F");
                return true;
            }

            grLogin.NumberOfTapsRequired = 0;
            Accedi.BackgroundColor = Color.FromHex("#95989a");
            return false;
        }

        void Signup()
        {
            Navigation.PushAsync(new SignUpContentPage());
        }

        void Recover()
        {
            Navigation.PushAsync(new RecoverPasswordContentPage());
        }

        /// <summary>
        /// Called only after a successful login; both values go to SecuredDataProvider together in
        /// one dictionary, under the keys username and password.
        /// </summary>
        void SaveCredentials(string object_id)
        {
            Dictionary<string, string> credentials = new Dictionary<string, string>();
            // Both values are trimmed, as NetworkManager.Login trims what it sends, so the stored
            // credentials are the ones that signed in.
            credentials["username"] = Email.Text.Trim();
            credentials["password"] = Password.Text.Trim();
            SecuredDataProvider.Set(credentials);
        }
    }
}
