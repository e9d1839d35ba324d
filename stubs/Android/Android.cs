// Stand-in for the Android host and Forms' Android platform, which can't run here (no Android, no renderer):
// the activity types that MainActivity and the resource designer files use, and the launcher that starts the
// MainLauncher activity.
using System;
using System.Linq;
using System.Reflection;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity
    {
        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }

        internal void PerformCreate(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }

    /// <summary>Stand-in for the Android launcher: creates the MainLauncher activity and runs its OnCreate.</summary>
    public static class Launcher
    {
        public static Activity Start(Assembly assembly)
        {
            var type = assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.PerformCreate(null);
            return activity;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Screen.Show(application);
        }
    }
}
