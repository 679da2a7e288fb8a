/*
 * Maps a point to an item position by asking the native Android list behind a Forms ListView.
 */
using Android.Widget;
using App.Interfaces;
using System;
using Xamarin.Forms.Platform.Android;
using ListView = Xamarin.Forms.ListView;

[assembly: Xamarin.Forms.Dependency(typeof(App.Droid.Services.ListViewGetItemService))]
namespace App.Droid.Services;

public class ListViewGetItemService : IListViewGetItemService
{
    /// <summary>
    /// Returns -1 when there is no native list, after an error, and when PointToPosition finds no
    /// item there. The point is in pixels relative to the list, and fractions are truncated, so
    /// 10.9 becomes 10.
    /// </summary>
    public int GetItemFromPoint(double x, double y, ListView formsListView)
    {
        try
        {
            var listViewRenderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(formsListView) as ListViewRenderer;
            if (listViewRenderer?.Control == null)
            {
                return -1;
            }

            return listViewRenderer.Control.PointToPosition((int)x, (int)y);
        }
        catch (Exception ex)
        {
            App.ManageException(ex);
        }
        return -1;
    }
}
