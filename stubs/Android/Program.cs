// Stand-in for the Android launcher: starts the MainLauncher activity and keeps the app running until Enter
// or end of input.
static class Program
{
    static void Main()
    {
        Android.App.Launcher.Start(typeof(Program).Assembly);
        System.Console.ReadLine();
    }
}
