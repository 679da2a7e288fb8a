/*
 * Android renderer for PickerAdvanced that removes the native picker's margins, padding and
 * background on first attach, so the control sits flush inside its Forms layout.
 */
using Android.Content;
using Android.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(global::App.Controls.PickerAdvanced), typeof(App.Droid.PickerAdvancedRenderer))]
namespace App.Droid
{
    class PickerAdvancedRenderer : PickerRenderer
    {
        private Context context;

        public PickerAdvancedRenderer(Context context) : base(context)
        {
            try
            {
                this.context = context;
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            try
            {
                base.OnElementChanged(e);

                // This runs only when there is no old element, so a renderer moved to another
                // picker keeps the layout it set the first time.
                if (e.OldElement == null)
                {
                    // Copies the control's current layout params into margin params, keeping the
                    // width and height and setting only the margins to zero.
                    var layoutParams = new ViewGroup.MarginLayoutParams(this.Control.LayoutParameters);
                    layoutParams.SetMargins(0, 0, 0, 0);
                    this.LayoutParameters = layoutParams;
                    // The same params object is assigned to both the renderer and the native
                    // control.
                    this.Control.LayoutParameters = layoutParams;
                    this.Control.SetPadding(0, 0, 0, 0);
                    // Removing the background also removes the native underline and the padding
                    // that comes with it.
                    this.Control.Background = null;
                    this.SetPadding(0, 0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }
    }
}
