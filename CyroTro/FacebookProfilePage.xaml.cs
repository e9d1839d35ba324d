/*
 * Runs a token-response login in a WebView and loads the signed-in user's profile into shared
 * state. The view starts at the OAuth dialog URL built from ClientId, and each completed
 * navigation passes its URL to ExtractAccessTokenFromUrl. Once a token appears,
 * GetFacebookProfileAsync fetches the Graph profile, which is stored in
 * Global.Instance.facebookProfile before the page pops itself.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using FacebookLogin.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FacebookLogin;

namespace CyroTro
{
    public partial class FacebookProfilePage : ContentPage
    {
        
        private string ClientId = "YOUR_FACEBOOK_APP_ID";
        
        public FacebookProfilePage()
        {
            InitializeComponent();
            

            string url = "https://www.facebook.com/v2.9/dialog/oauth?client_id=" + ClientId + "&display=popup&response_type=token&redirect_uri=https://www.facebook.com/connect/login_success.html";
            var webView = new WebView
            {
                Source = url,
                HeightRequest = 1
            };
            webView.Navigated += WebViewOnNavigated;
            Content = webView;
        }

        /// <summary>
        /// Navigations without a token, such as the dialog page itself, yield an empty string and
        /// are ignored.
        /// </summary>
        private async void WebViewOnNavigated(object sender, WebNavigatedEventArgs e)
        {
            string accessToken = ExtractAccessTokenFromUrl(e.Url);
            if (accessToken != "")
            {
                var facebookProfile = await GetFacebookProfileAsync(accessToken);
                Global.Instance.facebookProfile = facebookProfile;
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Example: for the redirect URL ending in #access_token=ABC&amp;expires_in=3600, the fixed
        /// prefix is stripped and everything from &amp;expires_in= is cut, leaving ABC. A URL with
        /// a different prefix keeps that prefix in the result.
        /// </summary>
        private string ExtractAccessTokenFromUrl(string url)
        {
            if (url.Contains("access_token") && url.Contains("&expires_in="))
            {
                var accessToken = url.Replace("https://www.facebook.com/connect/login_success.html#access_token=", "");
                return accessToken.Remove(accessToken.IndexOf("&expires_in="));
            }
            return string.Empty;
        }

        public async Task<FacebookProfile> GetFacebookProfileAsync(string accessToken)
        {
            // CYROTRO_PROFILE_HOST, when set, replaces the Graph host. GetStringAsync throws on a
            // non-success status, so the caller neither stores a profile nor pops.
            var requestUrl = (Environment.GetEnvironmentVariable("CYROTRO_PROFILE_HOST") ?? "https://graph.facebook.com") + "/v2.7/me/?fields=name,picture,work,website,religion,location,locale,link,cover,age_range,birthday,devices,email,first_name,last_name,gender,hometown,is_verified,languages&access_token=" + accessToken;

            var httpClient = new HttpClient();
            var userJson = await httpClient.GetStringAsync(requestUrl);

             var facebookProfile = JsonConvert.DeserializeObject<FacebookProfile>(userJson);
            

            return facebookProfile;
        }
    }
}
