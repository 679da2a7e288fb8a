/*
 * Shares an image and a text message through the Android share sheet. The stream is decoded into a
 * bitmap, written as a PNG to a temp file, exposed through the app's FileProvider and attached to
 * an ACTION_SEND intent started from the current activity. The result is true once the chooser
 * starts and false after a reported error; it says nothing about whether the user shared.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using App.Interfaces;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Xamarin.Forms.Platform.Android;
using Process = System.Diagnostics.Process;
using File = Java.IO.File;
using FileStream = System.IO.FileStream;
using Path = System.IO.Path;

[assembly: Xamarin.Forms.Dependency(typeof(App.Droid.Services.ShareService))]
namespace App.Droid.Services;

public class ShareService : Activity, IShare
{
    public ShareService()
    {

    }

    public async Task<bool> Share(string subject, string message, System.IO.MemoryStream stream)
    {
        try
        {
            // The name is fixed, so each share overwrites the previous file.
            var target = Path.Combine(Path.GetTempPath(), "ticket.png");
            var file = new File(target);
            var intent = new Intent(Intent.ActionSend);
            var imageSourceHandler = new StreamImagesourceHandler();
            intent.PutExtra(Intent.ExtraText, message);
            intent.SetType("image/png");
            // The caller's stream is passed as it is, neither copied nor rewound.
            var p = Xamarin.Forms.ImageSource.FromStream(() => stream);
            var bitmapImage = await imageSourceHandler.LoadImageAsync(p, Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, default);
            using (var fileOutputStream = new FileStream(file.AbsolutePath, System.IO.FileMode.Create))
            {
                // Quality 100 has no effect for PNG.
                bitmapImage.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, fileOutputStream);
            }

            Android.Net.Uri uri = FileProvider.GetUriForFile(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.PackageName + ".fileprovider", file);
            intent.PutExtra(Intent.ExtraStream, uri);
            // SetFlags replaces all flags, so it must come before the AddFlags calls. Read
            // permission lets the receiving app open the content Uri, and NewTask lets the intent
            // start from outside a task.
            intent.SetFlags(ActivityFlags.NoHistory);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.AddFlags(ActivityFlags.NewTask);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(Intent.CreateChooser(intent, "Share Image"));
            return true;
        }
        catch (Exception ex)
        {
            App.ManageException(ex);
        }
        return false;
    }
}
