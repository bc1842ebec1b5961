// Stand-in of the plugin Xamarin.Essentials: MediaPicker, the device's camera. A photo is a plain picture
// (a 320x240 PNG: sky over ground, with a dark square in the middle), written to $HOME/foto_N.png.
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;

namespace Xamarin.Essentials
{
    public class FileResult
    {
        internal FileResult(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        const int Width = 320, Height = 240;
        static int count;

        /// <summary>Takes a photo at once and prints "Câmera: PATH".</summary>
        public static Task<FileResult> CapturePhotoAsync()
        {
            var photo = new Bitmap(Width, Height);
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    int argb = y < Height / 2 ? unchecked((int)0xFF87CEEB) : unchecked((int)0xFF228B22);
                    if (x >= 130 && x < 190 && y >= 90 && y < 150) argb = unchecked((int)0xFF333333);
                    photo.SetPixel(x, y, argb);
                }
            string path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                                                 "foto_" + (++count) + ".png");
            using (var f = File.Create(path)) photo.Compress(Bitmap.CompressFormat.Png, 100, f);
            Android.Host.Device.Print("Câmera: " + path);
            return Task.FromResult(new FileResult(path));
        }
    }
}
