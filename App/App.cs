using System;
using Xamarin.Forms;

namespace App
{
    /// <summary>
    /// The shared Forms application. The Android head sets the launch values before it loads it.
    /// </summary>
    public class App : Application
    {
        public static string Ticket { get; set; }
        public static string DeviceId { get; set; }
        public static Uri DeepLink { get; set; }

        public App()
        {
            MainPage = new ContentPage();
        }

        public static void ManageException(Exception ex)
        {
            Console.WriteLine(ex);
        }
    }
}
