// Stand-in for the Xam.Plugin.Connectivity package (Plugin.Connectivity), which is not served here:
// the device is always connected.
namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }

    public class Connectivity
    {
        public bool IsConnected => true;
    }
}
