/*
 * Declares the contracts through which code asks the platform for a base address, two sets of
 * analytics events, a view captured as bytes, the list item under a point, sharing of a stream, a
 * view's place on screen and the clearing of a web view's session. None holds state or logic; what
 * each call does comes entirely from the class that implements it.
 */
using System.IO;
using System.Threading.Tasks;
using App.Controls;
using Xamarin.Forms;

namespace App.Interfaces
{
    public interface IBaseUrl
    {
        string Get();
    }

    public interface IAppsFlyer
    {
        void TraceLogin(string login, string cardId, string dataoraLogin);
        void TraceOpenRegistration();
    }

    public interface IImageCapture
    {
        byte[] StackLayoutCapture(View view);
    }

    public interface IListViewGetItemService
    {
        int GetItemFromPoint(double x, double y, ListView formsListView);
    }

    public interface IOptimove
    {
        void LoginReportEvent(string tipoFrontend, decimal saldo, string contratto, string env);
        void BetPlacementReportEvent(string contratto, string prodotto, decimal amount, decimal saldo);
        void PageVisitReportEvent(string title, string category);
    }

    public interface IShare
    {
        /// <summary>
        /// The attachment arrives as a MemoryStream, so it is already wholly in memory when Share
        /// is called.
        /// </summary>
        Task<bool> Share(string subject, string message, MemoryStream stream);
    }

    public interface IViewLocationService
    {
        Point GetLocationOnScreen(View view);
    }

    public interface IWebViewSessionService
    {
        void ClearSession(WebViewAdvanced webView);
    }
}
