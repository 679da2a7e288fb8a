/*
 * Android renderer for EntryAdvanced that paints the native text field white and gives the
 * PhoneCompany entry type a small horizontal padding. AutoPackage is switched off in the
 * constructor, before the base renderer builds the control.
 */
using Android.Content;
using Android.Graphics;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using App.Controls;

[assembly: ExportRenderer(typeof(global::App.Controls.EntryAdvanced), typeof(App.Droid.EntryAdvancedRenderer))]
namespace App.Droid
{
    public class EntryAdvancedRenderer : EntryRenderer
    {
        public EntryAdvancedRenderer(Context context) : base(context)
        {
            try
            {
                AutoPackage = false;
            }
            catch (Exception ex)
            {
                App.ManageException(ex);

            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            try
            {
                base.OnElementChanged(e);

                var textCtrl = this.Control;
                if (textCtrl != null)
                {
                    // A solid background colour replaces the native field's default background
                    // drawable, including its underline.
                    textCtrl.SetBackgroundColor(Android.Graphics.Color.White);

                    // Both checks run only after the base call, which creates Control, and only
                    // when an element is being attached rather than removed.
                    if (e.NewElement != null)
                    {
                        if (e.NewElement is EntryAdvanced entry)
                        {
                            if (entry.Type == EntryAdvanced.TypeEntry.PhoneCompany)
                            {
                                // Android padding is in raw pixels: 5 px on the left and right, 0
                                // on the top and bottom, whatever the screen density.
                                textCtrl.SetPadding(5, 0, 5, 0);
                            }
                        }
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
