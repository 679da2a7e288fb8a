/*
 * Android renderer for CustomLabel that turns on inter-word justification when the element's
 * JustifyText is true.
 */
using System;
using Android.OS;
using Android.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using App.Controls;

[assembly: ExportRenderer(typeof(global::App.Controls.CustomLabel), typeof(App.Droid.CustomLabelRenderer))]
namespace App.Droid
{
    public class CustomLabelRenderer : LabelRenderer
    {
        public CustomLabelRenderer(Android.Content.Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Element is CustomLabel label)
                {
                    // JustificationMode exists only from API 26 (Oreo), so older devices keep the
                    // default alignment. The check runs when an element is attached, and a later
                    // JustifyText change is not picked up here.
                    if (label.JustifyText && Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        Control.JustificationMode = JustificationMode.InterWord;
                    }
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }
    }
}
