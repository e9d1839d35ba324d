#pragma warning disable 1591

namespace CyroTro.Droid {
  /// <summary>
  /// Helper class that has references to all resources in the application.
  /// </summary>
  public partial class Resource {

    public partial class Style {
      
      static Style() {
        global::Android.Runtime.ResourceIdManager.UpdateIdValues();
      }
      
      private Style() {
      }
    }
  }
}
#pragma warning restore 1591
