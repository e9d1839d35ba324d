using System.Collections.Generic;
using Newtonsoft.Json;

namespace FacebookLogin.Models
{
    /// <summary>
    /// Profile returned by the social login's profile call, under the field names the page asks for.
    /// </summary>
    public class FacebookProfile
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("picture")]
        public Picture Picture { get; set; }

        [JsonProperty("age_range")]
        public AgeRange AgeRange { get; set; }

        [JsonProperty("devices")]
        public List<Device> Devices { get; set; }
    }
}
