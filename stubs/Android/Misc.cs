// Stand-in of the Android host: Android.Manifest, Android.Provider, Android.Net, Android.Icu.Text, AndroidX.Core and Org.Json, as the app names them.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>android_id: 16 hex digits, fixed for this machine (from its name). Other names are not set (null).</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                if (name != AndroidId) return null;
                using (var sha = SHA256.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(System.Environment.MachineName));
                    var sb = new StringBuilder();
                    for (int i = 0; i < 8; i++) sb.Append(hash[i].ToString("x2"));
                    return sb.ToString();
                }
            }
        }
    }
}

namespace Android.Net
{
    // Named by the app only in a using alias.
    public abstract class Uri : Java.Lang.Object { }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : Java.Lang.Object
    {
        /// <summary>Prints "Permission: NAME" for each permission asked.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            foreach (var p in permissions) Android.Host.Device.Print("Permission: " + p);
        }
    }
}

namespace AndroidX.Core.Content
{
    // Namespace imported by the app; no type of it is used.
    public class ContextCompat : Java.Lang.Object { }
}

namespace Org.Json
{
    // Namespace imported by the app; no type of it is used.
    public class JSONObject : Java.Lang.Object { }
}
