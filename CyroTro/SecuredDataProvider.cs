/*
 * Keeps a string dictionary as one JSON value under the SecureStorage key "artist". Set overwrites
 * it, Clear removes it, and Get reads it back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CyroTro
{
    public class SecuredDataProvider
    {
        public static async Task Set(IDictionary<string, string> data)
        {
            string json = JsonConvert.SerializeObject(data);
            await SecureStorage.SetAsync("artist", json);
        }

        public static void Clear()
        {
            SecureStorage.Remove("artist");
        }

        public static async Task<IDictionary<string, string>> Get()
        {
            IDictionary<string, string> obj;
            string json = await SecureStorage.GetAsync("artist");
            // If deserialization throws, for example on invalid JSON, callers get an empty
            // dictionary rather than an exception.
            try
            {
                obj = JsonConvert.DeserializeObject<IDictionary<string, string>>(json);
            }
            catch
            {
                obj = new Dictionary<string, string>();
            }
            return obj;
        }
    }
}
