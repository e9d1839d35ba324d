// Stand-in for the Xamarin.Plugin.FilePicker package (Plugin.FilePicker), which is not served here.
// PickFile returns the file at the path named by CYROTRO_FILE, and null (a cancel) when it is unset.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public string FileName { get; set; }
        public byte[] DataArray { get; set; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new SettingFilePicker();
    }

    class SettingFilePicker : IFilePicker
    {
        public Task<FileData> PickFile(string[] allowedTypes = null)
        {
            var path = Environment.GetEnvironmentVariable("CYROTRO_FILE");
            if (string.IsNullOrEmpty(path))
                return Task.FromResult<FileData>(null);
            return Task.FromResult(new FileData { FileName = Path.GetFileName(path), DataArray = File.ReadAllBytes(path) });
        }
    }
}
