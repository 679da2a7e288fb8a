// The start: does Android's part and no more. Launches MainActivity through the stand-in host with
// an ACTION_VIEW intent for the URI on the command line (a launcher intent when none is given), then
// prints what the app holds.
using System;
using Android.App;
using Android.Content;

var intent = args.Length > 0
    ? new Intent(Intent.ActionView).SetDataAndType(Android.Net.Uri.Parse(args[0]), null)
    : null;
ActivityThread.Launch<App.Droid.MainActivity>(intent);

Console.WriteLine("Application: " + Xamarin.Forms.Application.Current?.GetType().FullName);
Console.WriteLine("Ticket: " + App.App.Ticket);
Console.WriteLine("DeepLink: " + App.App.DeepLink);
Console.WriteLine("DeviceId: " + App.App.DeviceId);
