/*
 * Returns the Android asset folder URI to IBaseUrl callers through the Xamarin.Forms dependency
 * service. Any exception goes to App.ManageException and the method returns null.
 */
using System;
using App.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(App.Droid.BaseUrl))]
namespace App.Droid
{
    public class BaseUrl : IBaseUrl
    {
        public string Get()
        {
            try
            {
                return "file:///android_asset/";
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
            return null;
        }
    }
}
