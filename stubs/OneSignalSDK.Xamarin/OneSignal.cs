// Stand-in for the OneSignalSDK.Xamarin push service, which is not served here. It keeps the push flag and
// the tags it is sent; the host delivers an opened notification with NotifyOpened.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OneSignalSDK.Xamarin.Core;

namespace OneSignalSDK.Xamarin.Core
{
    public class NotificationOpenedResult
    {
    }
}

namespace OneSignalSDK.Xamarin
{
    public class OneSignal
    {
        public static OneSignal Default { get; } = new OneSignal();

        public bool PushEnabled { get; set; }
        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();
        public event Action<NotificationOpenedResult> NotificationOpened;

        /// <summary>Starts a new app session: handlers of an earlier session are dropped.</summary>
        public void Initialize(string appId)
        {
            NotificationOpened = null;
        }

        public Task SendTag(string key, string value)
        {
            Tags[key] = value;
            return Task.CompletedTask;
        }

        public void NotifyOpened(NotificationOpenedResult result)
        {
            NotificationOpened?.Invoke(result);
        }
    }
}
