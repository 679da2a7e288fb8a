/*
 * Sends login, bet and page-visit events to the marketing library's singleton. Login and bet first
 * set the user id to the contract code, then report a named event whose .NET parameter map
 * DictionaryExtensions turns into Java objects; page visits use the library's own page-visit event
 * type. Every method reports exceptions to App.ManageException instead of throwing, so a failing
 * event is simply not sent.
 */
using App.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Boolean = Java.Lang.Boolean;
using Double = Java.Lang.Double;
using Float = Java.Lang.Float;
using Integer = Java.Lang.Integer;
using Object = Java.Lang.Object;

[assembly: Xamarin.Forms.Dependency(typeof(App.Droid.Services.OptimoveService))]
namespace App.Droid.Services;

public class OptimoveService : IOptimove
{
    public void LoginReportEvent(string tipoFrontend, decimal saldo, string contratto, string env)
    {
        try
        {
            // Convert.ToInt32 rounds to the nearest integer, with ties to even: a balance of 10.5
            // gives 10 and 11.5 gives 12. A value outside the int range throws OverflowException,
            // and no event is sent.
            var p = new Dictionary<string, object>
            {
                { "frontend", tipoFrontend },
                { "saldo", Convert.ToInt32(saldo) },
                { "cod_contratto", contratto },
                { "env", env }
            };
            var d = p.AsJavaDictionary();
            Com.Optimove.Android.Optimove.Instance.SetUserId(contratto);
            Com.Optimove.Android.Optimove.Instance.ReportEvent("login_app", d);
        }
        catch (Exception ex)
        {
            App.ManageException(ex);
        }
    }
    public void BetPlacementReportEvent(string contratto, string prodotto, decimal amount, decimal saldo)
    {
        try
        {
            // The amount is scaled by 100 before rounding: 2.50 gives 250, and 12.345 gives
            // 1234.5, which rounds to 1234.
            var p = new Dictionary<string, object>
            {
                { "cod_contratto", contratto },
                { "prodotto", prodotto },
                { "amount", Convert.ToInt32(amount * 100) },
                { "saldo", Convert.ToInt32(saldo) }
            };
            var d = p.AsJavaDictionary();
            Com.Optimove.Android.Optimove.Instance.SetUserId(contratto);
            Com.Optimove.Android.Optimove.Instance.ReportEvent("bet_placement", d);
        }
        catch (Exception ex)
        {
            App.ManageException(ex);
        }
    }

    public void PageVisitReportEvent(string title, string category)
    {
        try
        {
            // The part before the first '?' is the title. With an empty category, the text after
            // the last '?' becomes the category: "Home?tab=1" gives title "Home" and category
            // "?tab=1". A null title throws and is reported.
            var splitTitle = title.Split('?');
            var pageTitle = splitTitle.FirstOrDefault();
            var pageCategory = category;
            if (string.IsNullOrWhiteSpace(category) && splitTitle.Length > 1)
            {
                pageCategory = "?" + splitTitle.LastOrDefault();
            }
            var p = new Com.Optimove.Android.Main.Events.Core_events.SetPageVisitEvent( pageTitle, pageCategory);
            Com.Optimove.Android.Optimove.Instance.ReportEvent(p);
        }
        catch (Exception ex)
        {
            App.ManageException(ex);
        }
    }
}

/// <summary>
/// Converts .NET values into the Java objects the native library accepts. A null dictionary gives
/// an empty one, and null values stay null.
/// </summary>
public static class DictionaryExtensions
{
    public static Dictionary<string, Object> AsJavaDictionary(this Dictionary<string, object> parameters)
    {
        if (parameters == null)
        {
            return new Dictionary<string, Object>();
        }

        var result = new Dictionary<string, Object>();
        foreach (var kv in parameters)
        {
            result[kv.Key] = kv.Value?.AsJavaLangObject();
        }
        return result;
    }

    public static Object AsJavaLangObject(this object obj)
    {
        if (obj == null)
        {
            return null;
        }
        // Common primitives map to their Java boxed types; any other type, such as decimal, is
        // sent as its ToString text, converted implicitly to a Java string.
        return obj switch
        {
            string s => new Java.Lang.String(s),
            int i => new Integer(i),
            bool b => new Boolean(b),
            long l => new Java.Lang.Long(l),
            double d => new Double(d),
            float f => new Float(f),
            _ => obj.ToString(),
        };
    }
}
