/*
 * Launcher activity: on creation it runs the base setup, initializes Forms with itself, then hands
 * the screen to a new App.
 */
using Android.App;
using Android.OS;

namespace CyroTro.Droid
{
    [Activity(Label = "CyroTro", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
