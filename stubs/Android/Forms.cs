// Stand-in for Forms' Android platform without a renderer. Forms.Init installs the platform services;
// Screen does what the renderers do when a page comes on screen (enables it, sends Disappearing to the page it
// covers and Appearing to it, prints it) and answers alerts and action sheets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// The theme is always Light here, unlike Android, which follows the device's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// The action runs at once on the calling thread here, unlike Android, which posts it to
        /// the main looper; to match, IsInvokeRequired is always false.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();
        public Ticker CreateTicker() => new TimerTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Every named size is 14 here, unlike Android, where each NamedSize maps to its own size.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);
        /// <summary>
        /// This throws here, unlike Android, which gives the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Screen.Print("open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // The callback runs on a thread-pool timer thread here, unlike Android, which calls it
            // on the main thread.
            timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
        }

        public void QuitApplication()
        {
        }

        /// <summary>
        /// Every view measures as zero here, unlike Android, which measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));
    }

    class TimerTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    /// <summary>The screen of the device: shows the top page and answers dialogs.</summary>
    public static class Screen
    {
        static readonly object gate = new object();
        static readonly HashSet<NavigationPage> watched = new HashSet<NavigationPage>();
        static Page shown;
        static Application current;

        /// <summary>Answers for the next dialogs, in order: a bool for an alert, a button text for an action sheet.</summary>
        public static Queue<object> Answers { get; } = new Queue<object>();

        public static void Print(string line) => Console.WriteLine(line);

        internal static void Show(Application application)
        {
            if (current != null)
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(current, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(current, Page.ActionSheetSignalName);
            }
            current = application;
            shown = null;
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage))
                    return;
                // As on Android, a new main page comes with a new platform: the modal pages shown over the old
                // main page are gone.
                while (application.NavigationProxy.ModalStack.Count > 0)
                    application.NavigationProxy.PopModalAsync(false);
                Refresh();
            };
            application.ModalPushed += (s, e) => Refresh();
            application.ModalPopped += (s, e) => Refresh();
            MessagingCenter.Subscribe<Page, AlertArguments>(application, Page.AlertSignalName, (page, args) =>
            {
                Print($"alert {args.Title}: {args.Message}");
                args.SetResult(Answers.Count > 0 ? (bool)Answers.Dequeue() : true);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(application, Page.ActionSheetSignalName, (page, args) =>
            {
                Print($"sheet {args.Title}: {string.Join(" / ", args.Buttons)}");
                args.SetResult(Answers.Count > 0 ? (string)Answers.Dequeue() : args.Buttons.First());
            });
            Refresh();
        }

        static void Refresh()
        {
            Page page;
            lock (gate)
            {
                var main = Application.Current.MainPage;
                page = main.Navigation.ModalStack.LastOrDefault() ?? main;
                page.IsPlatformEnabled = true;
                if (page is NavigationPage navigation)
                {
                    if (watched.Add(navigation))
                    {
                        navigation.Pushed += (s, e) => Refresh();
                        navigation.Popped += (s, e) => Refresh();
                        navigation.PoppedToRoot += (s, e) => Refresh();
                    }
                    page = navigation.CurrentPage;
                }
                if (page == shown)
                    return;
                shown?.SendDisappearing();
                shown = page;
                page.IsPlatformEnabled = true;
            }
            Print("page " + page.GetType().Name);
            page.SendAppearing();
        }
    }
}
