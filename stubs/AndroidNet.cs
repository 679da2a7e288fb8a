// Stand-in for Android.Net, Android.Net.Http, Android.Provider and Android.Util: URIs kept as
// written, SSL errors, android_id, MediaStore's names, Base64 and Rational.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Android.Net
{
    /// <summary>A URI kept as written: unlike System.Uri it keeps the case of its authority.</summary>
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Scheme
        {
            get
            {
                var colon = text.IndexOf(':');
                var end = text.IndexOfAny(new[] { '/', '?', '#' });
                return colon > 0 && (end < 0 || colon < end) ? text.Substring(0, colon) : null;
            }
        }

        public string EncodedAuthority
        {
            get
            {
                var rest = Scheme == null ? text : text.Substring(Scheme.Length + 1);
                if (!rest.StartsWith("//"))
                    return null;
                rest = rest.Substring(2);
                var end = rest.IndexOfAny(new[] { '/', '?', '#' });
                return end < 0 ? rest : rest.Substring(0, end);
            }
        }

        public override string ToString() => text;

        public override bool Equals(object obj) => obj is Uri other && other.text == text;

        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
        public SslError(int primaryError, string url)
        {
            PrimaryError = primaryError;
            Url = url;
        }

        public int PrimaryError { get; }
        public string Url { get; }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>android_id: 16 hex digits, stable for this machine and the app's package.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Any name other than android_id gives null here, while Android returns the value
                // stored for that setting, and android_id is derived from the machine name and
                // package rather than read from the device.
                if (name != AndroidId)
                    return null;
                var seed = System.Environment.MachineName + "/" + Android.App.ActivityThread.PackageName;
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(seed));
                return string.Concat(hash.Take(8).Select(b => b.ToString("x2")));
            }
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Util
{
    public class Rational : Java.Lang.Object
    {
        public Rational(int numerator, int denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public int Numerator { get; }
        public int Denominator { get; }

        public override string ToString() => Numerator + "/" + Denominator;
    }

    [Flags]
    public enum Base64Flags
    {
        Default = 0
    }

    public static class Base64
    {
        /// <summary>
        /// Bad input throws FormatException from Convert.FromBase64String, where Android's
        /// Base64.decode throws IllegalArgumentException.
        /// </summary>
        public static byte[] Decode(string str, Base64Flags flags) => Convert.FromBase64String(str);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed defaults of a 1080 by 1920 screen at density 3, unlike Android, which
        /// fills them from the device's display.
        /// </summary>
        public float Density { get; set; } = 3f;
        public float ScaledDensity { get; set; } = 3f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }
}
