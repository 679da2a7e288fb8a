// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res: contexts, intents
// resolved against the host's list of installed apps, the package's assets and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public virtual string PackageName => ActivityThread.PackageName;
        public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
        public virtual Android.Content.Res.Resources Resources => ActivityThread.Resources;
        public virtual Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        /// <summary>
        /// CacheDir is the host's temporary folder in this stub, shared with other programs, where
        /// Android gives each app its own private cache directory.
        /// </summary>
        public virtual Java.IO.File CacheDir => new Java.IO.File(Path.GetTempPath());
        public virtual Context ApplicationContext => Android.App.Application.Context;

        /// <summary>Starts the activity that handles the intent; the system chooser always does.</summary>
        public virtual void StartActivity(Intent intent)
        {
            // Handlers match only the action and MIME type here; Android intent filters also match
            // categories and the data URI's scheme and host, so in this stub a VIEW intent for a
            // link finds every app listed for VIEW with no type.
            if (intent.Action != Intent.ActionChooser && !intent.Handlers().Any())
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            ActivityThread.StartedActivities.Add(intent);
        }

        public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
            ActivityThread.UriGrants.Add((toPackage, uri));
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(Context baseContext)
        {
            BaseContext = baseContext;
        }

        public Context BaseContext { get; protected set; }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NoHistory = 0x40000000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName)
        {
            PackageName = packageName;
        }

        public string PackageName { get; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";

        private readonly Android.OS.Bundle extras = new Android.OS.Bundle();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public List<string> Categories { get; } = new List<string>();

        /// <summary>The extras, or null when the intent carries none.</summary>
        public Android.OS.Bundle Extras => extras.Count == 0 ? null : extras;

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        public ComponentName ResolveActivity(Android.Content.PM.PackageManager packageManager)
        {
            var app = Handlers().FirstOrDefault();
            return app == null ? null : new ComponentName(app.PackageName);
        }

        /// <summary>The installed apps whose filter takes this intent's action and type.</summary>
        internal IEnumerable<InstalledApp> Handlers() =>
            ActivityThread.InstalledApps.Where(a => a.Action == Action && (a.MimeType == null || a.MimeType == Type));

        public override string ToString() => $"Intent {{ act={Action} dat={Data} typ={Type} }}";
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000
    }

    public enum LaunchMode
    {
        Multiple,
        SingleTop,
        SingleTask,
        SingleInstance
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The flags are ignored in this stub; on Android MatchDefaultOnly keeps only activities
        /// whose filters include CATEGORY_DEFAULT.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            intent.Handlers().Select(a => new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = a.PackageName } }).ToList();
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
    }

    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    /// <summary>The package's assets: the Assets folder beside the app in its output.</summary>
    public class AssetManager : Java.Lang.Object
    {
        /// <summary>
        /// A missing asset throws .NET's FileNotFoundException or DirectoryNotFoundException here,
        /// where Xamarin.Android raises Java.IO.FileNotFoundException.
        /// </summary>
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}
