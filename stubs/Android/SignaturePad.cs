// Stand-in of the plugin Xamarin.Controls.SignaturePad: a pad that gives a plain picture of a signed stroke.
using System;
using Android.Graphics;

namespace Xamarin.Controls
{
    public class SignaturePadView : Android.Views.View
    {
        const int PadWidth = 300, PadHeight = 100;

        public SignaturePadView(Android.Content.Context context) : base(context) { }

        /// <summary>
        /// The pad as a picture: white, with one black signature stroke. shouldCrop trims the picture to the
        /// stroke (with a small margin); the pad keeps its own proportions, so keepAspectRatio changes nothing.
        /// </summary>
        public Bitmap GetImage(bool shouldCrop, bool keepAspectRatio)
        {
            var pad = new Bitmap(PadWidth, PadHeight);
            for (int i = 0; i < pad.Pixels.Length; i++) pad.Pixels[i] = unchecked((int)0xFFFFFFFF);

            // a looping stroke across the pad
            int minX = PadWidth, minY = PadHeight, maxX = 0, maxY = 0;
            double px = 0, py = 0;
            for (int step = 0; step <= 400; step++)
            {
                double t = step / 400.0;
                double x = 20 + 260 * t + 12 * Math.Sin(t * Math.PI * 10);
                double y = 55 - 25 * Math.Sin(t * Math.PI * 5) * (1 - 0.5 * t);
                if (step > 0) Line(pad, px, py, x, y);
                px = x; py = y;
                minX = Math.Min(minX, (int)x); maxX = Math.Max(maxX, (int)x);
                minY = Math.Min(minY, (int)y); maxY = Math.Max(maxY, (int)y);
            }
            if (!shouldCrop) return pad;

            const int margin = 4;
            int left = Math.Max(0, minX - margin), top = Math.Max(0, minY - margin);
            int right = Math.Min(PadWidth - 1, maxX + margin), bottom = Math.Min(PadHeight - 1, maxY + margin);
            var cropped = new Bitmap(right - left + 1, bottom - top + 1);
            for (int y = top; y <= bottom; y++)
                for (int x = left; x <= right; x++)
                    cropped.SetPixel(x - left, y - top, pad.GetPixel(x, y));
            return cropped;
        }

        // A black line two pixels thick.
        static void Line(Bitmap bmp, double x0, double y0, double x1, double y1)
        {
            int n = (int)Math.Ceiling(Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0))) + 1;
            for (int i = 0; i <= n; i++)
            {
                int x = (int)Math.Round(x0 + (x1 - x0) * i / n), y = (int)Math.Round(y0 + (y1 - y0) * i / n);
                for (int dy = 0; dy < 2; dy++)
                    for (int dx = 0; dx < 2; dx++)
                        if (x + dx >= 0 && x + dx < bmp.Width && y + dy >= 0 && y + dy < bmp.Height)
                            bmp.SetPixel(x + dx, y + dy, unchecked((int)0xFF000000));
            }
        }
    }
}

namespace SignaturePad
{
    // Namespace imported by the app; no type of it is used.
    public static class SignaturePadInfo { }
}
