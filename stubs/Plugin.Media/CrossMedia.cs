// Stand-in for the Xam.Plugin.Media package (Plugin.Media), which is not served here.
// The gallery and the camera both return the file at the path named by CYROTRO_PHOTO, and null (a cancel)
// when it is unset.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }
        bool IsTakePhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new SettingMedia();
    }

    class SettingMedia : IMedia
    {
        /// <summary>
        /// Both flags are fixed true here; the plugin reports what the device can do.
        /// </summary>
        public bool IsPickPhotoSupported => true;
        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        static Task<MediaFile> Photo()
        {
            var path = Environment.GetEnvironmentVariable("CYROTRO_PHOTO");
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(path));
        }

        /// <summary>
        /// Both calls ignore the options, so PhotoSize never shrinks the photo as Xam.Plugin.Media
        /// does.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Photo();

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Photo();
    }
}
