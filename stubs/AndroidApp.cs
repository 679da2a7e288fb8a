// Stand-in for Android.App: activities with the host-side calls that stand for what Android does
// (launch, new intent, leaving, results, permission answers, picture-in-picture), dialogs, and the
// host's record of the device: installed apps, grants, started activities, toasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    /// <summary>An app on the device: its package and the action and MIME type it handles (null: any).</summary>
    public record InstalledApp(string PackageName, string Action, string MimeType);

    public static class ActivityThread
    {
        private static string packageName;

        /// <summary>The package name, read from the AndroidManifest.xml of the output.</summary>
        public static string PackageName => packageName ??= (string)XDocument
            .Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root.Attribute("package");

        public static Android.Content.Res.Resources Resources { get; private set; } = new Android.Content.Res.Resources();
        public static List<InstalledApp> InstalledApps { get; } = new List<InstalledApp>();
        public static List<Intent> StartedActivities { get; } = new List<Intent>();
        public static List<(Intent Intent, int RequestCode)> StartedActivitiesForResult { get; } = new List<(Intent, int)>();
        public static List<(string Package, Android.Net.Uri Uri)> UriGrants { get; } = new List<(string, Android.Net.Uri)>();
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();
        public static List<(string[] Permissions, int RequestCode)> PermissionRequests { get; } = new List<(string[], int)>();
        public static string LastToast { get; internal set; }
        public static AlertDialog LastDialog { get; internal set; }

        /// <summary>Launches the activity as Android does: intent and context set, created, started, then the main looper run.</summary>
        public static T Launch<T>(Intent intent = null) where T : Activity, new()
        {
            var activity = new T { Intent = intent ?? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher) };
            Application.Context = new Application();
            Looper.MainThread = System.Threading.Thread.CurrentThread;
            activity.PerformCreate(null);
            activity.PerformStart();
            Looper.MainLooper.RunUntilIdle();
            return activity;
        }

        /// <summary>A new device: API 34, default display, no other apps, grants or records.</summary>
        public static void Reset()
        {
            Build.VERSION.SdkInt = BuildVersionCodes.UpsideDownCake;
            Resources = new Android.Content.Res.Resources();
            Looper.MainLooper.Clear();
            InstalledApps.Clear();
            StartedActivities.Clear();
            StartedActivitiesForResult.Clear();
            UriGrants.Clear();
            GrantedPermissions.Clear();
            PermissionRequests.Clear();
            LastToast = null;
            LastDialog = null;
        }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : ContextWrapper
    {
        public Activity()
        {
            // An activity's BaseContext is the activity itself in this stub; on Android it is the
            // separate context the system attaches when the activity is created.
            BaseContext = this;
        }

        public Intent Intent { get; set; }
        public Application Application => (Application)Android.App.Application.Context;
        public Android.Views.View ContentView { get; private set; }
        public bool IsFinishing { get; private set; }
        public bool IsInPictureInPictureMode { get; private set; }
        public PictureInPictureParams PictureInPictureParams { get; private set; }
        public (int RequestCode, string[] Permissions, Permission[] GrantResults)? LastPermissionsResult { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnUserLeaveHint() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            LastPermissionsResult = (requestCode, permissions, grantResults);
        }

        public virtual void OnPictureInPictureModeChanged(bool isInPictureInPictureMode, Android.Content.Res.Configuration newConfig)
        {
            IsInPictureInPictureMode = isInPictureInPictureMode;
        }

        /// <summary>
        /// SetContentView only stores the view in this stub; Android also attaches it to the
        /// activity's window.
        /// </summary>
        public void SetContentView(Android.Views.View view) => ContentView = view;

        /// <summary>
        /// Finish only sets IsFinishing in this stub; Android then goes on to pause, stop and
        /// destroy the activity.
        /// </summary>
        public void Finish() => IsFinishing = true;

        /// <summary>
        /// RunOnUiThread always posts the action to the main looper in this stub, so it runs only
        /// when the looper is next run; Android runs it at once when called on the UI thread and
        /// posts it only from other threads.
        /// </summary>
        public void RunOnUiThread(Action action) => Looper.MainLooper.Post(action);

        public Permission CheckSelfPermission(string permission) =>
            ActivityThread.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        public void RequestPermissions(string[] permissions, int requestCode) =>
            ActivityThread.PermissionRequests.Add((permissions, requestCode));

        /// <summary>
        /// The intent is recorded even when no installed app handles it, whereas Android throws
        /// ActivityNotFoundException in that case.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) =>
            ActivityThread.StartedActivitiesForResult.Add((intent, requestCode));

        public void EnterPictureInPictureMode(PictureInPictureParams args)
        {
            PictureInPictureParams = args;
            Looper.MainLooper.Post(() => OnPictureInPictureModeChanged(true, new Android.Content.Res.Configuration()));
        }

        // Host-side calls: what Android does to the activity.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformStart() => OnStart();

        public void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
            Looper.MainLooper.RunUntilIdle();
        }

        public void PerformUserLeaving()
        {
            OnUserLeaveHint();
            Looper.MainLooper.RunUntilIdle();
        }

        public void DispatchActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
            Looper.MainLooper.RunUntilIdle();
        }

        /// <summary>The user answers a permission request: the grants change, then the activity is told.</summary>
        public void DispatchRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            for (var i = 0; i < permissions.Length; i++)
            {
                if (grantResults[i] == Permission.Granted)
                    ActivityThread.GrantedPermissions.Add(permissions[i]);
                else
                    ActivityThread.GrantedPermissions.Remove(permissions[i]);
            }
            OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Looper.MainLooper.RunUntilIdle();
        }

        public void DispatchPictureInPictureModeChanged(bool isInPictureInPictureMode)
        {
            OnPictureInPictureModeChanged(isInPictureInPictureMode, new Android.Content.Res.Configuration());
            Looper.MainLooper.RunUntilIdle();
        }
    }

    public class PictureInPictureParams : Java.Lang.Object
    {
        public Android.Util.Rational AspectRatio { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private Android.Util.Rational aspectRatio;

            public Builder SetAspectRatio(Android.Util.Rational ratio)
            {
                aspectRatio = ratio;
                return this;
            }

            public PictureInPictureParams Build() => new PictureInPictureParams { AspectRatio = aspectRatio };
        }
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Positive = -1
    }

    public class AlertDialog : Java.Lang.Object
    {
        private readonly Dictionary<DialogButtonType, Android.Widget.Button> buttons = new Dictionary<DialogButtonType, Android.Widget.Button>();

        public string Message { get; private set; }
        public bool Cancelable { get; private set; } = true;

        /// <summary>The dialog's button, which the user taps with PerformClick.</summary>
        public Android.Widget.Button GetButton(DialogButtonType which) => buttons.GetValueOrDefault(which);

        public class Builder : Java.Lang.Object
        {
            private readonly Context context;
            private readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);

            public Builder SetCancelable(bool cancelable)
            {
                dialog.Cancelable = cancelable;
                return this;
            }

            public AlertDialog Show()
            {
                ActivityThread.LastDialog = dialog;
                return dialog;
            }

            private Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                var button = new Android.Widget.Button(context) { Text = text };
                // Tapping a button here only calls the handler, with the dialog and -1 or -2 as
                // which; Android also dismisses the dialog afterwards.
                button.Click += (s, e) => handler(dialog, new DialogClickEventArgs((int)which));
                dialog.buttons[which] = button;
                return this;
            }
        }
    }
}
