// Stand-in for the AppsFlyer Android SDK (Com.Appsflyer): it records init, dev key, start and each
// logged event and prints them. There is no attribution server here, so Start tells the registered
// conversion listener of an organic install.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Appsflyer
{
    public interface IAppsFlyerConversionListener
    {
        void OnConversionDataSuccess(IDictionary<string, Java.Lang.Object> conversionData);
        void OnConversionDataFail(string errorMessage);
        void OnAppOpenAttribution(IDictionary<string, string> attributionData);
        void OnAttributionFailure(string errorMessage);
    }

    public static class AFInAppEventType
    {
        public const string Login = "af_login";
    }

    public class AppsFlyerLib
    {
        private IAppsFlyerConversionListener conversionListener;

        public static AppsFlyerLib Instance { get; private set; } = new AppsFlyerLib();

        public string DevKey { get; private set; }
        public bool DebugLog { get; private set; }
        public bool Started { get; private set; }
        public string AppInviteOneLink { get; private set; }
        public bool DisableAdvertisingIdentifiers { get; private set; }
        public List<(string Name, IDictionary<string, Java.Lang.Object> Values)> LoggedEvents { get; } = new List<(string, IDictionary<string, Java.Lang.Object>)>();

        /// <summary>A fresh SDK, as in a new process.</summary>
        public static void Reset() => Instance = new AppsFlyerLib();

        /// <summary>
        /// Only stored here; the real SetDebugLog also turns on the SDK's own logcat output.
        /// </summary>
        public void SetDebugLog(bool enabled) => DebugLog = enabled;

        public AppsFlyerLib Init(string devKey, IAppsFlyerConversionListener listener, Android.Content.Context context)
        {
            DevKey = devKey;
            conversionListener = listener;
            Console.WriteLine("AppsFlyer: init with dev key " + devKey);
            return this;
        }

        public void SetAppInviteOneLink(string oneLinkId) => AppInviteOneLink = oneLinkId;

        public void RegisterConversionListener(Android.Content.Context context, IAppsFlyerConversionListener listener) => conversionListener = listener;

        public void SetDisableAdvertisingIdentifiers(bool disable) => DisableAdvertisingIdentifiers = disable;

        public void Start(Android.Content.Context context, string devKey)
        {
            Started = true;
            Console.WriteLine("AppsFlyer: started with dev key " + devKey);
            // The listener is called synchronously inside Start, before it returns. The real SDK
            // delivers conversion data later, on its own thread, after hearing from its servers.
            conversionListener?.OnConversionDataSuccess(new Dictionary<string, Java.Lang.Object>
            {
                ["af_status"] = "Organic",
                ["is_first_launch"] = true
            });
        }

        public void LogEvent(Android.Content.Context context, string eventName, IDictionary<string, Java.Lang.Object> eventValues)
        {
            LoggedEvents.Add((eventName, eventValues));
            Console.WriteLine("AppsFlyer: event " + eventName + " " + string.Join(", ", eventValues.Select(kv => kv.Key + "=" + kv.Value)));
        }
    }
}
