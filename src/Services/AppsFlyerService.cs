/*
 * Logs a login event and a registration-opened event through the tracking library's singleton,
 * using the current activity's base context. Each method builds a string-keyed map of Java
 * objects, and any exception, such as a missing current activity, goes to App.ManageException, so
 * callers never see it.
 */
using App.Interfaces;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(App.Droid.Services.AppsFlyerService))]
namespace App.Droid.Services;

public class AppsFlyerService : IAppsFlyer
{
    public void TraceLogin(string login, string cardId, string dataoraLogin)
    {
        try
        {

            var dictionary = new Dictionary<string, Java.Lang.Object>();
            // The bool and strings become Java objects through implicit conversions.
            dictionary.Add("af_validated", true);
            dictionary.Add("af_param_1", login);
            dictionary.Add("af_date_a", dataoraLogin);
            dictionary.Add("af_customer_user_id", cardId);

            Com.Appsflyer.AppsFlyerLib.Instance.LogEvent(CrossCurrentActivity.Current.Activity.BaseContext, Com.Appsflyer.AFInAppEventType.Login, dictionary);
        }
        catch (Exception ex)
        {
            App.ManageException(ex);
        }

    }

    public void TraceOpenRegistration()
    {
        try
        {

            var dictionary = new Dictionary<string, Java.Lang.Object>();

            // The event map is empty, and the event name is a plain string rather than a
            // predefined event type.
            Com.Appsflyer.AppsFlyerLib.Instance.LogEvent(CrossCurrentActivity.Current.Activity.BaseContext, "OpenRegistration", dictionary);
        }
        catch (Exception ex)
        {
            App.ManageException(ex);
        }

    }



}
