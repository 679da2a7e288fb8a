/*
 * Android renderer for LabelAdvanced that picks a font size to fill the space layout offers. After
 * the base measure, it converts the spec sizes from pixels into scaled units and subtracts the
 * element's margins. It then chooses the size at which every character, taken as a kX by kY cell,
 * covers that area. The result is clamped to the element's MinFontSize and MaxFontSize before it
 * is written back to FontSize.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using App.Controls;

[assembly: ExportRenderer(typeof(global::App.Controls.LabelAdvanced), typeof(App.Droid.LabelAdvancedRenderer))]
namespace App.Droid
{
    public class LabelAdvancedRenderer : LabelRenderer
    {
        public LabelAdvancedRenderer(Context context) : base(context)
        {

        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // El texto del label es inyectado en el .xaml

            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            try
            {
                var control = Control;
                var element = Element;
                var controlAdvanced = Element as LabelAdvanced;

                if (control != null && element != null)
                {
                    var widthMode = MeasureSpec.GetMode(widthMeasureSpec);
                    var widthSize = MeasureSpec.GetSize(widthMeasureSpec);

                    var heightMode = MeasureSpec.GetMode(heightMeasureSpec);
                    var heightSize = MeasureSpec.GetSize(heightMeasureSpec);

                    var marginWidthDefault = controlAdvanced.MarginWidthAutoSize;
                    var marginHeightDefault = controlAdvanced.MarginHegihtAutoSize;

                    var minSize = controlAdvanced.MinFontSize;
                    var maxSize = controlAdvanced.MaxFontSize;

                    // Dividing by ScaledDensity turns pixels into the units FontSize uses. For
                    // example, 600 px at density 3 with a width margin of 20 gives 180.
                    var deltaWidth = widthSize / Resources.DisplayMetrics.ScaledDensity - marginWidthDefault;
                    var deltaHeight = heightSize / Resources.DisplayMetrics.ScaledDensity - marginHeightDefault;

                    if (!String.IsNullOrWhiteSpace(element.Text))
                    {
                        var text = element.Text;

                        double kX = 1.2;
                        double kY = 1.4;

                        // The text may carry the placeholders {0} to {3}, which receive kX, kY and
                        // the two available sizes before the length is counted. A stray brace
                        // throws a FormatException, which is caught below.
                        text = string.Format(text, kX, kY, deltaWidth, deltaHeight);

                        var charNumber = text.Length;

                        // This solves charNumber × (kX·s) × (kY·s) = width × height for s. A 180 ×
                        // 100 area with 50 characters gives sqrt(18000 / 84) ≈ 14.6, truncated to
                        // 14.
                        var fontSize = (int)Math.Sqrt((deltaWidth * deltaHeight) / (charNumber * kX * kY));

                        // The value is clamped into [MinFontSize, MaxFontSize]. With a minimum of
                        // 16, the 14 above becomes 16.
                        element.FontSize = fontSize > maxSize ? maxSize : fontSize < minSize ? minSize : fontSize;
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
