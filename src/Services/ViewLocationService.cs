/*
 * Returns a Forms view's on-screen position, converted from pixels to density-independent units,
 * or (0,0) when the view has no native view yet.
 */
using Android.App;
using App.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using View = Xamarin.Forms.View;

[assembly: Xamarin.Forms.Dependency(typeof(App.Droid.Services.ViewLocationService))]
namespace App.Droid.Services;

public class ViewLocationService : IViewLocationService
{
    public Point GetLocationOnScreen(View view)
    {
        var renderer = Platform.GetRenderer(view);
        if (renderer?.View == null)
        {
            return Point.Zero;
        }

        var pos = new int[2];
        renderer.View.GetLocationOnScreen(pos);
        // Pixels are divided by the density: at 2.625, a native x of 525 gives 200.
        var density = Android.App.Application.Context.Resources.DisplayMetrics.Density;
        var screenX = pos[0] / density;
        var screenY =  pos[1] /density;
        return new Point(screenX, screenY);
    }
}
