// Stand-in of the plugin Xamarin.Essentials: Share, Launcher and Permissions print on the device console what would be shared, opened or asked.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        public class BasePlatformPermission
        {
            public BasePlatformPermission() { }
        }
    }

    public class ShareFile
    {
        internal readonly string FullPath;
        public ShareFile(string fullPath) { FullPath = fullPath; }
    }

    public class ShareFileRequest
    {
        public ShareFileRequest() { }
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        /// <summary>Prints "Share: PATH" (and the title of the share sheet).</summary>
        public static Task RequestAsync(ShareFileRequest request)
        {
            Android.Host.Device.Print("Share: " + request.File?.FullPath +
                                      (string.IsNullOrEmpty(request.Title) ? "" : " (" + request.Title + ")"));
            return Task.CompletedTask;
        }
    }

    public class ReadOnlyFile
    {
        internal readonly string FullPath;
        public ReadOnlyFile(string fullPath) { FullPath = fullPath; }
    }

    public class OpenFileRequest
    {
        public OpenFileRequest() { }
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        /// <summary>Prints "Launcher: PATH", the file a viewer would open.</summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            Android.Host.Device.Print("Launcher: " + request.File?.FullPath);
            return Task.CompletedTask;
        }
    }
}
