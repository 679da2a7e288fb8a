/*
 * Adds to WebView two bindable flags and a JsMessage event carrying JsActionMessage. Code that
 * receives a page's message passes it on through RaiseJsMessage, which invokes subscribers
 * synchronously on the caller's thread and does nothing when none are attached.
 */
using System;
using SharedLayer.Json;
using Xamarin.Forms;

namespace App.Controls
{
    public class WebViewAdvanced : WebView
    {
        /// <summary>
        /// Unless set, EnablePostMessage is false and VerticalScrolling is true.
        /// </summary>
        public static readonly BindableProperty EnablePostMessageProperty = BindableProperty.Create(nameof(EnablePostMessage), typeof(bool), typeof(WebViewAdvanced), false);
        public static readonly BindableProperty VerticalScrollingProperty = BindableProperty.Create(nameof(VerticalScrolling), typeof(bool), typeof(WebViewAdvanced), true);

        /// <summary>Raised for each message the page posts to the app.</summary>
        public event EventHandler<JsActionMessage> JsMessage;

        public bool EnablePostMessage
        {
            get => (bool)GetValue(EnablePostMessageProperty);
            set => SetValue(EnablePostMessageProperty, value);
        }

        public bool VerticalScrolling
        {
            get => (bool)GetValue(VerticalScrollingProperty);
            set => SetValue(VerticalScrollingProperty, value);
        }

        public void RaiseJsMessage(JsActionMessage message)
        {
            JsMessage?.Invoke(this, message);
        }
    }
}
