/*
 * Adds four bindable doubles to a Label and keeps them in the bindable-property store: MinFontSize
 * 8 and MaxFontSize 40 by default, and MarginWidthAutoSize and MarginHegihtAutoSize 0. The class
 * itself measures nothing; setting a value only stores it and raises the usual property-changed
 * notification, so whatever sizes the text must read these values.
 */
using Xamarin.Forms;

namespace App.Controls
{
    /// <summary>
    /// A label whose font size the platform fits to its area, within MinFontSize and MaxFontSize.
    /// </summary>
    public class LabelAdvanced : Label
    {
        /// <summary>
        /// No check keeps MinFontSize at or below MaxFontSize; setting MinFontSize to 50 while
        /// MaxFontSize stays at 40 stores both as given.
        /// </summary>
        public static readonly BindableProperty MinFontSizeProperty = BindableProperty.Create(nameof(MinFontSize), typeof(double), typeof(LabelAdvanced), 8.0);
        public static readonly BindableProperty MaxFontSizeProperty = BindableProperty.Create(nameof(MaxFontSize), typeof(double), typeof(LabelAdvanced), 40.0);
        public static readonly BindableProperty MarginWidthAutoSizeProperty = BindableProperty.Create(nameof(MarginWidthAutoSize), typeof(double), typeof(LabelAdvanced), 0.0);
        public static readonly BindableProperty MarginHegihtAutoSizeProperty = BindableProperty.Create(nameof(MarginHegihtAutoSize), typeof(double), typeof(LabelAdvanced), 0.0);

        public double MinFontSize
        {
            get => (double)GetValue(MinFontSizeProperty);
            set => SetValue(MinFontSizeProperty, value);
        }

        public double MaxFontSize
        {
            get => (double)GetValue(MaxFontSizeProperty);
            set => SetValue(MaxFontSizeProperty, value);
        }

        public double MarginWidthAutoSize
        {
            get => (double)GetValue(MarginWidthAutoSizeProperty);
            set => SetValue(MarginWidthAutoSizeProperty, value);
        }

        public double MarginHegihtAutoSize
        {
            get => (double)GetValue(MarginHegihtAutoSizeProperty);
            set => SetValue(MarginHegihtAutoSizeProperty, value);
        }
    }
}
