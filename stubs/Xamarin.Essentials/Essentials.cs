// Stand-in for Xamarin.Essentials, whose served package throws off a device.
// SecureStorage persists as JSON in the folder named by CYROTRO_DATA; every permission is granted;
// Launcher prints what it opens, as Device.OpenUri does on the platform stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("CYROTRO_DATA")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyroTro");
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, "securestorage.json");
            }
        }

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        static void Save(Dictionary<string, string> values) => File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));

        public static Task SetAsync(string key, string value)
        {
            var values = Load();
            values[key] = value;
            Save(values);
            return Task.CompletedTask;
        }

        public static Task<string> GetAsync(string key) =>
            Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);

        public static bool Remove(string key)
        {
            var values = Load();
            var removed = values.Remove(key);
            Save(values);
            return removed;
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class LocationWhenInUse : BasePermission { }
        public class Camera : BasePermission { }
        public class Media : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);
    }

    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(string uri)
        {
            Console.WriteLine("open " + uri);
            return Task.FromResult(true);
        }
    }
}
