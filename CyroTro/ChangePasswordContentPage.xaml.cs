/*
 * Lets the user change their password. Tapping the change button sends the old, new and
 * confirmation fields to the server and reports the result in an alert.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyroTro
{
    public partial class ChangePasswordContentPage : ContentPage
    {
        public ChangePasswordContentPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            //  Aggiungo la gesture recognizer per il bottone indietro
            LeftBarButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Navigation.PopAsync(); }), NumberOfTapsRequired = 1 });

            CambiaButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Change(); }), NumberOfTapsRequired = 1 });
        }

        private async void Change()
        {
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;


            // A null result means success; any other string is an error message shown to the user
            // as is.
            string error = await NetworkManager.Instance.ChangePassword(Old.Text, New.Text, Confirm.Text);

            if (error == null)
            {
                await DisplayAlert("Attenzione", "Password modificata", "OK");
                // The page is popped only on success, so after a failure the typed fields stay for
                // another try.
                await Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("Attenzione", error, "OK");
            }

            // Reached after both outcomes, so the overlay is cleared once the alert has been
            // dismissed.
            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }

    }
}
