/*
 * Android renderer for CustomButton that switches the native button between the element's normal
 * colours and its disabled colours. Colours are applied once the native control has been created
 * and again each time IsEnabled changes. Exceptions in each step go to App.ManageException and are
 * not rethrown.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using App.Controls;

[assembly: ExportRenderer(typeof(global::App.Controls.CustomButton), typeof(App.Droid.CustomButtonRenderer))]
namespace App.Droid
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Button> args)
        {
            try
            {
                base.OnElementChanged(args);

                // Control is null until the base call has created the native button, so colours
                // are set only once it exists.
                if (Control != null)
                {
                    SetColors();
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            try
            {
                base.OnElementPropertyChanged(sender, args);

                // Only an IsEnabled change re-applies colours here. A change to any other property
                // leaves them as they are.
                if (args.PropertyName == "IsEnabled")
                {
                    SetColors();
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        private void SetColors()
        {
            try
            {
                // The as-cast yields null for an element that is not a CustomButton. The disabled
                // branch then throws, and the exception goes to App.ManageException.
                var control = Element as CustomButton;

                // The enabled state picks the colour pair: TextColor with BackgroundColor, or
                // TextColorDisabled with BackgroundColorDisabled.
                Control.SetTextColor(Element.IsEnabled ? Element.TextColor.ToAndroid() : control.TextColorDisabled.ToAndroid());
                Control.SetBackgroundColor(Element.IsEnabled ? Element.BackgroundColor.ToAndroid() : control.BackgroundColorDisabled.ToAndroid());
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }
    }
}
