using System;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace App.Controls
{
    public class CasinoWebViewAdvanced : WebView
    {
        /// <summary>Raised for each casino action the page sends to the app.</summary>
        public event EventHandler<JObject> JsMessage;

        public void RaiseJsMessage(JObject message)
        {
            JsMessage?.Invoke(this, message);
        }
    }
}
