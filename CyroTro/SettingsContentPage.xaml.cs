/*
 * Lets a signed-in user open the profile and password pages, sign out, delete the account and
 * switch push notifications on or off. The constructor wires a tap on each labelled view. LoadData
 * fetches the user detail from the server each time the page appears and sets the push switch from
 * it. Sign-out and a successful deletion both go through logout, which turns push off and clears
 * the global user objects and the secured storage before the page is popped. LoadData, the delete
 * flow and PushNotification each show the activity indicator and overlay while they wait and hide
 * them afterwards.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OneSignalSDK.Xamarin;

namespace CyroTro
{
    public partial class SettingsContentPage : ContentPage
    {
        public SettingsContentPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            LeftBarButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Navigation.PopAsync(); }), NumberOfTapsRequired = 1 });
            Info.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Navigation.PushAsync(new UserInfoContentPage()); }), NumberOfTapsRequired = 1 });
            Change.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Navigation.PushAsync(new ChangePasswordContentPage()); }), NumberOfTapsRequired = 1 });
            // logout has already cleared the global user, so nothing on this page may read
            // currentUser after this tap.
            Exit.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { logout(); Navigation.PopAsync(); }), NumberOfTapsRequired = 1 });
            Delete.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // Only the Ok answer continues. Cancel closes the alert and nothing is sent.
                    bool answer = await DisplayAlert("Attenzione", "Vuoi eliminare i tuo account?", "Ok", "Cancel");
                    if (answer)
                    {
                        ActivityIndicator.IsVisible = true;
                        ActivityIndicator.IsRunning = true;
                        Overlay.IsVisible = true;
                        // Deletion is keyed by user_id, while the detail lookups below use
                        // object_id.
                        bool res = await NetworkManager.Instance.DeleteUser(Global.Instance.currentUser.user_id);
                        if (res)
                        {
                            // On success the local session is cleared exactly as for a sign-out
                            // before the page is left.
                            logout();
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await DisplayAlert("Attenzione", "Errore nella cancellazione dell'accout, riprovare più tardi", "Ok");
                        }
                        ActivityIndicator.IsVisible = false;
                        ActivityIndicator.IsRunning = false;
                        Overlay.IsVisible = false;
                    }

                }),
                NumberOfTapsRequired = 1
            });

            // Set before any Toggled handler is attached, so this first value sends no request.
            // currentUserDetail must already be loaded when the page is built.
            Push.IsToggled = Global.Instance.currentUserDetail.receive_push;
        }

        private void logout()
        {
            OneSignal.Default.PushEnabled = false;

            Global.Instance.currentUser = null;
            Global.Instance.currentUserDetail = null;
            SecuredDataProvider.Clear();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including the return from the info or password page, so
            // the switch shows the server's current value.
            LoadData();
        }

        private async void LoadData()
        {
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;
            // Replaces the shared detail object that the constructor and PushNotification also
            // read.
            Global.Instance.currentUserDetail = await NetworkManager.Instance.UserDetail(Global.Instance.currentUser.object_id);
            // Unhooked while the switch takes the server value. Otherwise Toggled would call
            // Push_Toggled and send another push request.
            Push.Toggled -= Push_Toggled;
            Push.IsToggled = Global.Instance.currentUserDetail.receive_push;
            Push.Toggled += Push_Toggled;
            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }

        /// <summary>
        /// Passes the new switch state on: switched on sends true, switched off sends false.
        /// </summary>
        private void Push_Toggled(object sender, ToggledEventArgs e)
        {
            if (Push.IsToggled)
            {
                PushNotification(true);
            }
            else
            {
                PushNotification(false);
            }
        }

        private async void PushNotification(bool toset)
        {
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;
            // recover is the request's success flag. The detail is fetched again either way, so
            // the switch falls back to the stored value when the request fails.
            bool recover = await NetworkManager.Instance.PushNotification(toset);
            Global.Instance.currentUserDetail = await NetworkManager.Instance.UserDetail(Global.Instance.currentUser.object_id);
            // Detached as in LoadData, so showing the server value sends no request of its own.
            Push.Toggled -= Push_Toggled;
            Push.IsToggled = Global.Instance.currentUserDetail.receive_push;
            Push.Toggled += Push_Toggled;
            if (recover)
            {
                // Reads the switch after it was reset from the server, so OneSignal follows the
                // stored setting rather than the tap. When enabled, the device is tagged with the
                // user's object_id.
                if (Push.IsToggled)
                {
                    OneSignal.Default.PushEnabled = true;
                    OneSignal.Default.SendTag("userID", Global.Instance.currentUser.object_id);
                }
                else
                {
                    OneSignal.Default.PushEnabled = false;
                }
                await DisplayAlert("Attenzione", "Impostazioni modificate", "OK");
            }
            else
            {
                await DisplayAlert("Attenzione", "Errore", "OK");
            }
            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }
    }
}
