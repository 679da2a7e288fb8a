// Stand-in for Firebase Crashlytics (Firebase.Crashlytics) and the FirebasePushNotification plugin
// (Plugin.FirebasePushNotification): unsent crash reports are counted as sent; each intent handed
// to the push plugin is kept, and one with extras is a tapped notification.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        public int UnsentReportSends { get; private set; }

        public void SendUnsentReports() => UnsentReportSends++;
    }
}

namespace Plugin.FirebasePushNotification
{
    public static class FirebasePushNotificationManager
    {
        public static List<Intent> ProcessedIntents { get; } = new List<Intent>();

        /// <summary>Raised with a tapped notification's data.</summary>
        public static event EventHandler<IDictionary<string, object>> OnNotificationOpened;

        public static void ProcessIntent(Android.App.Activity activity, Intent intent)
        {
            ProcessedIntents.Add(intent);
            if (intent?.Extras != null)
                OnNotificationOpened?.Invoke(activity, intent.Extras);
        }
    }
}
