// Stand-in for Android.OS: the device's API level, its external storage, StrictMode and the main
// looper, the one queue of UI-thread work that the host runs on the thread that launched the app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Dictionary<string, object>
    {
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        O = 26,
        Tiramisu = 33,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device's API level; a test may set an older device.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;
        }
    }

    public static class StrictMode
    {
        public static VmPolicy CurrentVmPolicy { get; private set; }

        public static void SetVmPolicy(VmPolicy policy)
        {
            CurrentVmPolicy = policy;
        }

        public sealed class VmPolicy
        {
            public sealed class Builder
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";

        /// <summary>The folder named by EXTERNAL_STORAGE, else one in the temp folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(
            System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE")
            ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sdcard"));

        /// <summary>A standard folder of the shared storage, which a device always has.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var directory = new Java.IO.File(ExternalStorageDirectory, type);
            System.IO.Directory.CreateDirectory(directory.Path);
            return directory;
        }
    }

    public sealed class Looper
    {
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        public static Looper MainLooper { get; } = new Looper();

        /// <summary>The thread that launched the app; others, such as the JavaBridge thread, have no looper.</summary>
        internal static System.Threading.Thread MainThread { get; set; }

        public static Looper MyLooper() => System.Threading.Thread.CurrentThread == MainThread ? MainLooper : null;

        public void Post(Action action)
        {
            queue.Enqueue(action);
        }

        /// <summary>Runs the queued work, and the work it queues, until none is left.</summary>
        public void RunUntilIdle()
        {
            while (queue.TryDequeue(out var action))
            {
                action();
            }
        }

        public void Clear()
        {
            queue.Clear();
        }
    }
}
