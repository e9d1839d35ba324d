/*
 * Lets the signed-in user view and edit their profile. OnAppearing fetches the detail from
 * NetworkManager, caches it in Global.Instance.currentUserDetail and binds it through a
 * UserViewModel; tapping SalvaButton runs Update, which sends the edited fields and reports the
 * outcome in an alert. Both network paths show the activity indicator and overlay while waiting.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyroTro.Helpers;
namespace CyroTro
{
	public partial class UserInfoContentPage : ContentPage
	{
		public UserInfoContentPage()
		{
			InitializeComponent();
			// With the navigation bar hidden, the LeftBarButton tap is the page's way back.
			NavigationPage.SetHasNavigationBar(this, false);
			LeftBarButton.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					Navigation.PopAsync();
				}),
				NumberOfTapsRequired = 1
			});
			SalvaButton.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					Update();
				}),
				NumberOfTapsRequired = 1
			});
		}
		protected async override void OnAppearing()
		{
			ActivityIndicator.IsVisible = true;
			ActivityIndicator.IsRunning = true;
			Overlay.IsVisible = true;
			// Runs on every appearance, so returning to the page reloads the detail.
			UserDetail userDetail = await NetworkManager.Instance.UserDetail(Global.Instance.currentUser.object_id);
			Global.Instance.currentUserDetail = userDetail;
			UserViewModel userViewModel = new UserViewModel();
			// The context is set before UserDetail is assigned, so the bindings pick up the value
			// through PropertyChanged.
			this.BindingContext = userViewModel;
			userViewModel.UserDetail = Global.Instance.currentUserDetail;
			ActivityIndicator.IsVisible = false;
			ActivityIndicator.IsRunning = false;
			Overlay.IsVisible = false;
		}
		async void Update()
		{
			// Nested user fields use dotted keys; is_artist comes from the cached detail, not the
			// form.
			Dictionary<string, Object> dictionary = new Dictionary<string, Object>();
			dictionary.Add("user.first_name", Name.Text);
			dictionary.Add("user.last_name", Surname.Text);
			dictionary.Add("user.email", Email.Text);
			dictionary.Add("city", City.Text);
			dictionary.Add("address", Address.Text);
			dictionary.Add("phone", Tel.Text);
			dictionary.Add("is_artist", Global.Instance.currentUserDetail.is_artist);
			ActivityIndicator.IsVisible = true;
			ActivityIndicator.IsRunning = true;
			Overlay.IsVisible = true;
			User user = await NetworkManager.Instance.UpdateDetail(dictionary,null,null);
			// On success the cached facebookProfile is cleared and the page pops; a returned
			// error_txt is shown; a null user gets a generic error.
			if (user != null && user.error_txt == null)
			{
				Global.Instance.facebookProfile = null;
				await DisplayAlert("Informazioni modificate", "Informazioni modificate correttamente", "OK");
				await Navigation.PopAsync();
			}
			else if(user != null && user.error_txt != null)
			{
				await DisplayAlert("Attenzione", user.error_txt, "OK");	
			}
			else
			{
                await DisplayAlert("Attenzione", "Errore", "OK");	
            }
			// Reached on every path, including after the pop on success.
			ActivityIndicator.IsVisible = false;
			ActivityIndicator.IsRunning = false;
			Overlay.IsVisible = false;
		}
	}
}
