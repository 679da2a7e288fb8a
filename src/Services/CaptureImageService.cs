/*
 * Draws a Forms view's native Android view into an ARGB bitmap of its laid-out pixel size and
 * returns it PNG-encoded, or returns null after reporting any failure.
 */
using Android.Graphics;
using Android.Views;
using App.Interfaces;
using System;
using System.IO;
using Xamarin.Forms;
using View = Xamarin.Forms.View;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(App.Droid.Services.CaptureImageService))]
namespace App.Droid.Services;

public class CaptureImageService : IImageCapture
{
    public CaptureImageService()
    {
    }


    public byte[] StackLayoutCapture(View view)
    {
        try
        {
            var renderer = view.GetRenderer();
            var nativeView = renderer.View;

            // The size is in pixels. A view not yet laid out has width or height 0, CreateBitmap
            // then throws, and the method returns null.
            using (Bitmap b = Bitmap.CreateBitmap(nativeView.Width, nativeView.Height, Bitmap.Config.Argb8888))
            {
                Canvas c = new Canvas(b);

                nativeView.Draw(c);


                using (var stream = new MemoryStream())
                {

                    // PNG is lossless, so the quality of 90 has no effect.
                    b.Compress(Bitmap.CompressFormat.Png, 90, stream);
                    return stream.ToArray();
                }
            }
        }
        catch (Exception ex)
        {
            App.ManageException(ex);
        }

        return null;
    }
}
