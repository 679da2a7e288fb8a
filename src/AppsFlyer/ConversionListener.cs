/*
 * Each of the four callbacks turns its argument into one console line with a fixed prefix: the two
 * dictionaries as key=value pairs joined by a comma and a space, in the dictionary's enumeration
 * order, and the two failures as the message as given. The activity passed to the constructor is
 * kept in a read-only field for the instance's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Com.Appsflyer;

namespace App.Droid.AppsFlyer
{
    /// <summary>
    /// Receives AppsFlyer's install attribution and writes each callback's data to the console.
    /// </summary>
    public class ConversionListener : Java.Lang.Object, IAppsFlyerConversionListener
    {
        private readonly Activity activity;

        public ConversionListener(Activity activity)
        {
            this.activity = activity;
        }

        public void OnConversionDataSuccess(IDictionary<string, Java.Lang.Object> conversionData)
        {
            // Each value becomes text through string concatenation, so a null value prints as its
            // key and an equals sign with nothing after it; a map of a to 1 and b to null prints
            // a=1, b=. A null dictionary makes Select throw ArgumentNullException.
            Console.WriteLine("AppsFlyer conversion data: " + string.Join(", ", conversionData.Select(kv => kv.Key + "=" + kv.Value)));
        }

        public void OnConversionDataFail(string errorMessage)
        {
            Console.WriteLine("AppsFlyer conversion failure: " + errorMessage);
        }

        public void OnAppOpenAttribution(IDictionary<string, string> attributionData)
        {
            Console.WriteLine("AppsFlyer app open attribution: " + string.Join(", ", attributionData.Select(kv => kv.Key + "=" + kv.Value)));
        }

        public void OnAttributionFailure(string errorMessage)
        {
            Console.WriteLine("AppsFlyer attribution failure: " + errorMessage);
        }
    }
}
