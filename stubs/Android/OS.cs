// Stand-in of the Android host: Android.OS, Android.Util, Android.Runtime and the namespaces the app only imports.
using System;

namespace Android.OS
{
    /// <summary>Saved state passed to OnCreate; the stand-in always passes null.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        Bundle() { }
    }

    public sealed class Message : Java.Lang.Object
    {
        public int What { get; set; }
    }

    /// <summary>Runs its callback on the UI thread for each message sent to it.</summary>
    public class Handler : Java.Lang.Object
    {
        readonly Action<Message> handler;
        public Handler(Action<Message> handler) { this.handler = handler; }

        public bool SendMessage(Message msg)
        {
            Android.Host.UiLoop.Enqueue(() => handler(msg));
            return true;
        }
    }

    public enum BuildVersionCodes { S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in is an Android 13 phone.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Environment
    {
        public static string DirectoryDocuments => "Documents";

        /// <summary>The public folder of that type, under the app's data folder.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            string root = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "storage");
            return new Java.IO.File(System.IO.Path.Combine(root, type));
        }
    }
}

namespace Android.Util
{
    /// <summary>Logcat: written to standard error, not to the screen.</summary>
    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            string line = "I/" + tag + ": " + msg;
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        // A plain phone: 720x1280 pixels at density 2.
        public int WidthPixels { get; } = 720;
        public int HeightPixels { get; } = 1280;
        public float Density { get; } = 2f;
    }

}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

// Namespaces the app imports without using any of their types; each needs one type to exist.
namespace Android.Media { public sealed class RingtoneManager { RingtoneManager() { } } }
namespace Android.Hardware { public sealed class SensorManager { SensorManager() { } } }
namespace Android.Hardware.Display { public sealed class DisplayManager { DisplayManager() { } } }
namespace Android.Telephony { public sealed class TelephonyManager { TelephonyManager() { } } }
namespace Android.Text { public static class TextUtils { } }
namespace Android.App.Job { public sealed class JobScheduler { JobScheduler() { } } }
