/*
 * Sends a password-reset request for the typed email and reports the result in an alert; the back
 * button pops the page.
 */
using System;
using Xamarin.Forms;

namespace CyroTro
{
    public partial class RecoverPasswordContentPage : ContentPage
    {
        public RecoverPasswordContentPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            LeftBarButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Navigation.PopAsync();
                }),
                NumberOfTapsRequired = 1
            });

            RecuperaButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Forgot();
                }),
                NumberOfTapsRequired = 1
            });
        }

        /// <summary>
        /// A null result from ForgotPassword means the instructions were sent; any other string is
        /// shown as the alert text. The spinner and overlay cover the page while the call runs and
        /// are hidden once either alert is dismissed.
        /// </summary>
        async void Forgot()
        {
			ActivityIndicator.IsVisible = true;
			ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;

            string result = await NetworkManager.Instance.ForgotPassword(Email.Text);
            if (result == null)
            {
                await DisplayAlert("Attenzione", "Istruzioni inviate all'indirizzo email specificato", "OK");
            }
            else
            {
                await DisplayAlert("Attenzione", result, "OK");
            }

			ActivityIndicator.IsVisible = false;
			ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }

    }
}
