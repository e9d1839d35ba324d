/*
 * Picks the app's first page and handles opened push notifications. At start it reads the stored
 * "FIRST_TIME" flag: false or absent shows the tutorial carousel, true shows the home page, each
 * inside a navigation page. It then initializes OneSignal and subscribes to opened notifications.
 * When a notification is opened and Global.Instance.currentUser is set, the handler closes modals,
 * returns to the home page and calls its CheckNotification; with no user it only sets
 * fromNotification.
 */
using OneSignalSDK.Xamarin;
using Plugin.Settings;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyroTro
{
    public partial class App : Application
    {
        /// <summary>
        /// Set to true when a notification is opened while no user is set, so the opening is
        /// recorded rather than acted on.
        /// </summary>
        public bool fromNotification = false;

        public App()
        {

            InitializeComponent();
            
            // GetValueOrDefault returns false when the key was never stored, so a fresh install
            // takes the tutorial branch.
            var firstTime = CrossSettings.Current.GetValueOrDefault("FIRST_TIME", false);
            
               

            if (!firstTime)
            {
                var tutorial =new TutorialCarouselPage();
                // Always false here, since this branch runs only when firstTime is false.
                tutorial.AlreadyLoaded = firstTime;
                MainPage = new NavigationPage(tutorial);
            }else
            {
                var homePage = new HomeContentPage();

                MainPage = new NavigationPage(homePage);
            }
           
            OneSignal.Default.Initialize("YOUR-ONESIGNAL-APP-ID");

            OneSignal.Default.NotificationOpened += Default_NotificationOpened;


        }


        async void Default_NotificationOpened(OneSignalSDK.Xamarin.Core.NotificationOpenedResult result)
        {
            if(Global.Instance.currentUser != null)
            {
                // Home is the root of the main navigation stack, whatever page is pushed above it.
                var homePage = (HomeContentPage)Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.FirstOrDefault();
              
                // Modals are popped first because PopToRootAsync only unwinds the navigation
                // stack, not the modal stack.
                if (homePage.Navigation.ModalStack.Count > 0)
                {
                    await homePage.Navigation.PopModalAsync(false);
                }
                homePage.Navigation.PopToRootAsync(false);
                homePage.CheckNotification();
            }else
            {
                fromNotification = true;
            }
            

        }


        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
