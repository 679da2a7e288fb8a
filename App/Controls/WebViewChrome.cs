/*
 * A WebView with one bindable flag, VerticalScrolling, true unless set; unlike WebViewAdvanced it
 * has no message flag and raises no events.
 */
using Xamarin.Forms;

namespace App.Controls
{
    public class WebViewChrome : WebView
    {
        public static readonly BindableProperty VerticalScrollingProperty = BindableProperty.Create(nameof(VerticalScrolling), typeof(bool), typeof(WebViewChrome), true);

        public bool VerticalScrolling
        {
            get => (bool)GetValue(VerticalScrollingProperty);
            set => SetValue(VerticalScrollingProperty, value);
        }
    }
}
