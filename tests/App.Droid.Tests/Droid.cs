using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Droid.Tests
{
    /// <summary>Launches the app as a user does, on a new stand-in device, and puts views on its page.</summary>
    internal static class Droid
    {
        public static MainActivity Launch(string uri = null, BuildVersionCodes sdk = BuildVersionCodes.UpsideDownCake)
        {
            ActivityThread.Reset();
            Build.VERSION.SdkInt = sdk;
            Com.Appsflyer.AppsFlyerLib.Reset();
            Com.Optimove.Android.Optimove.Reset();
            Plugin.FirebasePushNotification.FirebasePushNotificationManager.ProcessedIntents.Clear();
            var intent = uri == null ? null : new Intent(Intent.ActionView).SetDataAndType(Android.Net.Uri.Parse(uri), null);
            return ActivityThread.Launch<MainActivity>(intent);
        }

        /// <summary>Puts the view on the app's page at the given bounds (dp) and lets the page lay it out.</summary>
        public static T Show<T>(T view, Rectangle bounds) where T : Xamarin.Forms.View
        {
            AbsoluteLayout.SetLayoutBounds(view, bounds);
            ((ContentPage)Xamarin.Forms.Application.Current.MainPage).Content = new AbsoluteLayout { Children = { view } };
            Looper.MainLooper.RunUntilIdle();
            return view;
        }

        /// <summary>The native control that the element's renderer shows.</summary>
        public static TNative ControlOf<TNative>(VisualElement element) where TNative : Android.Views.View =>
            (TNative)((Android.Views.ViewGroup)Xamarin.Forms.Platform.Android.Platform.GetRenderer(element).View).GetChildAt(0);

        public static string Console(Action action)
        {
            var original = System.Console.Out;
            var output = new StringWriter();
            System.Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(original);
            }
            return output.ToString();
        }
    }
}
