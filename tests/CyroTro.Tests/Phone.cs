using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyroTro.Tests
{
    /// <summary>Drives the app as a phone does: starts it as MainActivity does, reads the screen, taps.</summary>
    public class Phone
    {
        static readonly Recorder recorder = new Recorder();

        static Phone()
        {
            Console.SetOut(recorder);
        }

        /// <summary>Starts the app on a fresh device (empty settings folder) unless a folder is given.</summary>
        public static Phone Start(string folder = null)
        {
            var phone = new Phone { Folder = folder ?? Directory.CreateTempSubdirectory().FullName };
            Environment.SetEnvironmentVariable("CYROTRO_DATA", phone.Folder);
            Global.Instance.currentUser = null;
            Global.Instance.currentUserDetail = null;
            Global.Instance.facebookProfile = null;
            Screen.Answers.Clear();
            recorder.Clear();
            Android.App.Launcher.Start(typeof(CyroTro.Droid.MainActivity).Assembly);
            return phone;
        }

        /// <summary>Starts the app on a fresh device and closes the tutorial.</summary>
        public static Phone StartHome()
        {
            var phone = Start();
            phone.Tap("Close");
            phone.On<HomeContentPage>();
            return phone;
        }

        /// <summary>Signs in from Home through the login page and waits for Home to show the user.</summary>
        public void SignIn(string email, string password)
        {
            Tap("SectionLogin");
            On<LoginContentPage>();
            Type("Email", email);
            Type("Password", password);
            Tap("Accedi");
            On<HomeContentPage>();
            Wait(() => Find<View>("SectionLogged").IsVisible, what: "signed in");
        }

        /// <summary>Creates an account on the server, as a sign-up does, and returns its e-mail (password "secret1").</summary>
        public static string NewAccount(bool artist = false)
        {
            var email = $"user{Guid.NewGuid():N}@example.com";
            var form = new MultipartFormDataContent();
            foreach (var field in new Dictionary<string, string>
            {
                ["user.first_name"] = "Anna", ["user.last_name"] = "Riva", ["user.email"] = email, ["user.password"] = "secret1",
                ["city"] = "Roma", ["phone"] = "3330000000", ["accept_privacy"] = "True", ["is_artist"] = artist.ToString()
            })
                form.Add(new StringContent(field.Value), field.Key);
            new HttpClient().PostAsync(NetworkManager.HOST + "/api/signin/", form).Result.EnsureSuccessStatusCode();
            return email;
        }

        public string Folder { get; private set; }

        public IReadOnlyList<string> Lines => recorder.Lines;

        /// <summary>The page on screen.</summary>
        public Page Page
        {
            get
            {
                var main = Application.Current.MainPage;
                var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
                return page is NavigationPage navigation ? navigation.CurrentPage : page;
            }
        }

        public T On<T>(int seconds = 10) where T : Page
        {
            Wait(() => Page is T, seconds);
            return (T)Page;
        }

        public T Find<T>(string name) where T : Element => Page.FindByName<T>(name);

        /// <summary>Waits until the page on screen shows no Overlay: while a page loads, its overlay takes the taps.</summary>
        public void Loaded() => Wait(() => Find<View>("Overlay")?.IsVisible != true, what: "page loaded");

        public void Tap(string name)
        {
            Loaded();
            Tap(Find<View>(name));
        }

        static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == 1).ToList())
                tap.SendTapped(view);
        }

        /// <summary>Taps the view with a tap recognizer that shows the text, itself or in a label inside it.</summary>
        public void TapText(string text)
        {
            Loaded();
            Tap(All(Page).OfType<View>().Last(v => v.GestureRecognizers.Count > 0 && All(v).OfType<Label>().Any(l => l.Text == text)));
        }

        public static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        public void Type(string name, string text) => Find<InputView>(name).Text = text;

        public void Click(string name)
        {
            Loaded();
            Find<Button>(name).SendClicked();
        }

        public void TapRow(string listName, int index)
        {
            Loaded();
            var list = Find<ListView>(listName);
            list.NotifyRowTapped(index, list.TemplatedItems[index]);
        }

        /// <summary>Waits for an alert or an action sheet whose line holds the text.</summary>
        public void Saw(string text, int seconds = 10) => Wait(() => Lines.Any(l => l.Contains(text)), seconds, text);

        public static void Wait(Func<bool> condition, int seconds = 10, string what = "condition")
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Timed out waiting for " + what + "\n" + string.Join("\n", recorder.Lines));
                Thread.Sleep(20);
            }
        }

        class Recorder : TextWriter
        {
            readonly List<string> lines = new List<string>();
            readonly StringBuilder current = new StringBuilder();

            public override Encoding Encoding => Encoding.UTF8;

            public IReadOnlyList<string> Lines { get { lock (lines) return lines.ToList(); } }

            public void Clear() { lock (lines) lines.Clear(); }

            public override void Write(char value)
            {
                lock (lines)
                {
                    if (value == '\n') { lines.Add(current.ToString()); current.Clear(); }
                    else if (value != '\r') current.Append(value);
                }
            }
        }
    }
}
