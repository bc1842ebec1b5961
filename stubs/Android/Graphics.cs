// Stand-in of the Android host: Android.Graphics (a plain in-memory renderer, PNG in and out), written from the app's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Android.Graphics
{
    /// <summary>An ARGB colour (alpha in the top byte), as the app passes it to paints and views.</summary>
    public struct Color
    {
        readonly int argb;

        internal Color(int argb) { this.argb = argb; }

        internal int ToArgb() => argb;
        internal byte A => (byte)(argb >> 24);
        internal byte R => (byte)(argb >> 16);
        internal byte G => (byte)(argb >> 8);
        internal byte B => (byte)argb;

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color DarkGreen => new Color(unchecked((int)0xFF006400));

        /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            // Only hex strings are read here, and colour names such as "red" or "gray", which
            // Android's parseColor accepts, throw ArgumentException in this stub.
            if (colorString != null && colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9))
            {
                uint v = Convert.ToUInt32(colorString.Substring(1), 16);
                if (colorString.Length == 7) v |= 0xFF000000;
                return new Color(unchecked((int)v));
            }
            throw new ArgumentException("Unknown color: " + colorString);
        }

        public override string ToString() => "#" + ((uint)argb).ToString("x8");
    }

    public class Typeface : Java.Lang.Object
    {
        internal readonly bool Bold;
        Typeface(bool bold) { Bold = bold; }

        public static Typeface Default { get; } = new Typeface(false);
        public static Typeface DefaultBold { get; } = new Typeface(true);
    }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }

        public Color Color { get; set; } = Color.Black;
        public float TextSize { get; set; } = 12f;
        internal Style PaintStyle = Style.Fill;
        internal Typeface Face = Typeface.Default;

        public void SetStyle(Style style) { PaintStyle = style; }

        public Typeface SetTypeface(Typeface typeface)
        {
            Face = typeface ?? Typeface.Default;
            return typeface;
        }

        /// <summary>Width of the text in the font the PDF renderer uses (Helvetica / Helvetica-Bold).</summary>
        public float MeasureText(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0f;
            return FontMetrics.Width(text, Face.Bold) * TextSize / 1000f;
        }

        public sealed class Style
        {
            readonly string name;
            Style(string name) { this.name = name; }
            internal static Style Fill { get; } = new Style("FILL");
            public static Style Stroke { get; } = new Style("STROKE");
            public override string ToString() => name;
        }
    }

    /// <summary>Drawing surface of a PDF page: it keeps what is drawn, in page coordinates.</summary>
    public class Canvas : Java.Lang.Object
    {
        internal enum OpKind { Text, Line, Rect }

        internal sealed class Op
        {
            internal OpKind Kind;
            internal float X1, Y1, X2, Y2;   // page units, y downwards, scale applied
            internal float Sx, Sy;           // scale in force, for text
            internal string Text;
            internal float Size;
            internal bool Bold;
            internal bool Stroke;
            internal Color Color;
        }

        internal readonly List<Op> Ops = new List<Op>();
        float sx = 1f, sy = 1f;

        internal Canvas() { }

        public int Density { get; set; }

        public void Scale(float sx, float sy)
        {
            this.sx *= sx;
            this.sy *= sy;
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            Ops.Add(new Op
            {
                Kind = OpKind.Text, X1 = x * sx, Y1 = y * sy, Sx = sx, Sy = sy, Text = text ?? "",
                Size = paint.TextSize, Bold = paint.Face.Bold, Color = paint.Color
            });
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            Ops.Add(new Op
            {
                Kind = OpKind.Line, X1 = startX * sx, Y1 = startY * sy, X2 = stopX * sx, Y2 = stopY * sy,
                Stroke = true, Color = paint.Color
            });
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
            Ops.Add(new Op
            {
                Kind = OpKind.Rect, X1 = left * sx, Y1 = top * sy, X2 = right * sx, Y2 = bottom * sy,
                Stroke = paint.PaintStyle == Paint.Style.Stroke, Color = paint.Color
            });
        }
    }

    /// <summary>An in-memory picture: width x height ARGB pixels.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal int[] Pixels;
        readonly int width, height;
        bool recycled;

        internal Bitmap(int width, int height)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("width and height must be > 0");
            this.width = width;
            this.height = height;
            Pixels = new int[width * height];
        }

        internal Bitmap(int width, int height, int[] pixels)
        {
            this.width = width;
            this.height = height;
            Pixels = pixels;
        }

        public int Width => width;
        public int Height => height;

        internal int GetPixel(int x, int y) => Pixels[y * width + x];
        internal void SetPixel(int x, int y, int argb) => Pixels[y * width + x] = argb;

        /// <summary>Writes the picture as PNG (the only format the app asks for; quality does not apply to PNG).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (recycled) throw new InvalidOperationException("Can't compress a recycled bitmap");
            if (format != CompressFormat.Png) return false;
            PngCodec.Encode(this, stream);
            return true;
        }

        public void Recycle()
        {
            recycled = true;
            Pixels = new int[0];
        }

        internal bool IsRecycled => recycled;

        /// <summary>
        /// A new bitmap of the given size: bilinear when filter is set, nearest pixel otherwise. Asked
        /// for the source's own size it returns the source itself and creates none, as Android does.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            // Android returns the source itself only when it is immutable. This stub has no
            // mutability, so it returns the source for any bitmap of the same size.
            if (dstWidth == src.width && dstHeight == src.height) return src;
            var dst = new Bitmap(dstWidth, dstHeight);
            int sw = src.width, sh = src.height;
            for (int y = 0; y < dstHeight; y++)
            {
                for (int x = 0; x < dstWidth; x++)
                {
                    if (!filter)
                    {
                        int nx = Math.Min(sw - 1, (int)((x + 0.5) * sw / dstWidth));
                        int ny = Math.Min(sh - 1, (int)((y + 0.5) * sh / dstHeight));
                        dst.Pixels[y * dstWidth + x] = src.Pixels[ny * sw + nx];
                        continue;
                    }
                    double fx = Math.Max(0, (x + 0.5) * sw / dstWidth - 0.5);
                    double fy = Math.Max(0, (y + 0.5) * sh / dstHeight - 0.5);
                    int x0 = Math.Min(sw - 1, (int)fx), y0 = Math.Min(sh - 1, (int)fy);
                    int x1 = Math.Min(sw - 1, x0 + 1), y1 = Math.Min(sh - 1, y0 + 1);
                    double ax = fx - x0, ay = fy - y0;
                    int p00 = src.Pixels[y0 * sw + x0], p10 = src.Pixels[y0 * sw + x1];
                    int p01 = src.Pixels[y1 * sw + x0], p11 = src.Pixels[y1 * sw + x1];
                    int result = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        double c00 = (p00 >> shift) & 0xFF, c10 = (p10 >> shift) & 0xFF;
                        double c01 = (p01 >> shift) & 0xFF, c11 = (p11 >> shift) & 0xFF;
                        double top = c00 + (c10 - c00) * ax, bottom = c01 + (c11 - c01) * ax;
                        int c = (int)Math.Round(top + (bottom - top) * ay);
                        result |= (c & 0xFF) << shift;
                    }
                    dst.Pixels[y * dstWidth + x] = result;
                }
            }
            return dst;
        }

        public sealed class CompressFormat
        {
            readonly string name;
            CompressFormat(string name) { this.name = name; }
            public static CompressFormat Png { get; } = new CompressFormat("PNG");
            public override string ToString() => name;
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        /// <summary>Decodes a PNG (any other picture through System.Drawing when it can); null when the data is no picture.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            // Android throws ArrayIndexOutOfBoundsException when offset and length run past the
            // array. In this stub, Array.Copy throws ArgumentException instead.
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            Bitmap bmp = null;
            try { bmp = PngCodec.Decode(bytes); } catch (Exception) { bmp = null; }
            if (bmp == null) bmp = DecodeWithSystemDrawing(bytes);
            return bmp;
        }

        static Bitmap DecodeWithSystemDrawing(byte[] bytes)
        {
            try
            {
                using (var ms = new MemoryStream(bytes))
                using (var img = new System.Drawing.Bitmap(ms))
                {
                    var rect = new System.Drawing.Rectangle(0, 0, img.Width, img.Height);
                    var bd = img.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    var px = new int[img.Width * img.Height];
                    for (int y = 0; y < img.Height; y++)
                        System.Runtime.InteropServices.Marshal.Copy(bd.Scan0 + y * bd.Stride, px, y * img.Width, img.Width);
                    img.UnlockBits(bd);
                    return new Bitmap(img.Width, img.Height, px);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>PNG file format: writes 8-bit RGBA, reads non-interlaced PNGs of every colour type.</summary>
    internal static class PngCodec
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        static uint Crc(byte[] type, byte[] data)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (var b in type) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (var b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        static void WriteUInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var t = System.Text.Encoding.ASCII.GetBytes(type);
            WriteUInt(s, (uint)data.Length);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            WriteUInt(s, Crc(t, data));
        }

        internal static void Encode(Bitmap bmp, Stream output)
        {
            int w = bmp.Width, h = bmp.Height;
            var raw = new byte[h * (1 + w * 4)];
            int p = 0;
            for (int y = 0; y < h; y++)
            {
                raw[p++] = 0; // filter: none
                for (int x = 0; x < w; x++)
                {
                    int c = bmp.Pixels[y * w + x];
                    raw[p++] = (byte)(c >> 16); raw[p++] = (byte)(c >> 8); raw[p++] = (byte)c; raw[p++] = (byte)(c >> 24);
                }
            }
            // zlib stream: header, deflate data, Adler-32 of the raw data
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x9C);
            using (var d = new DeflateStream(z, CompressionMode.Compress, true)) d.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (var v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
            WriteUInt(z, (b << 16) | a);

            var ihdr = new byte[13];
            ihdr[0] = (byte)(w >> 24); ihdr[1] = (byte)(w >> 16); ihdr[2] = (byte)(w >> 8); ihdr[3] = (byte)w;
            ihdr[4] = (byte)(h >> 24); ihdr[5] = (byte)(h >> 16); ihdr[6] = (byte)(h >> 8); ihdr[7] = (byte)h;
            ihdr[8] = 8; ihdr[9] = 6; // 8 bits, RGBA
            output.Write(Signature, 0, Signature.Length);
            WriteChunk(output, "IHDR", ihdr);
            WriteChunk(output, "IDAT", z.ToArray());
            WriteChunk(output, "IEND", new byte[0]);
        }

        static int ReadInt(byte[] d, int p) => (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3];

        /// <summary>null when the data is not a PNG this reader handles (e.g. interlaced).</summary>
        internal static Bitmap Decode(byte[] data)
        {
            if (data.Length < 8) return null;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return null;
            int w = 0, h = 0, depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int len = ReadInt(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (type == "IHDR")
                {
                    w = ReadInt(data, start); h = ReadInt(data, start + 4);
                    depth = data[start + 8]; colorType = data[start + 9]; interlace = data[start + 12];
                }
                else if (type == "PLTE") { palette = new byte[len]; Array.Copy(data, start, palette, 0, len); }
                else if (type == "tRNS") { trns = new byte[len]; Array.Copy(data, start, trns, 0, len); }
                else if (type == "IDAT") idat.Write(data, start, len);
                else if (type == "IEND") break;
                pos = start + len + 4;
            }
            if (w <= 0 || h <= 0 || interlace != 0) return null;

            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : 4;
            int bitsPerPixel = channels * depth;
            int stride = (w * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);

            var raw = new byte[h * (stride + 1)];
            var zdata = idat.ToArray();
            using (var inflater = new DeflateStream(new MemoryStream(zdata, 2, zdata.Length - 2), CompressionMode.Decompress))
            {
                int got = 0, n;
                while (got < raw.Length && (n = inflater.Read(raw, got, raw.Length - got)) > 0) got += n;
                if (got < raw.Length) return null;
            }

            var cur = new byte[stride];
            var prev = new byte[stride];
            var bmp = new Bitmap(w, h);
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int left = i >= bpp ? cur[i - bpp] : 0, up = prev[i], ul = i >= bpp ? prev[i - bpp] : 0;
                    int add;
                    switch (f)
                    {
                        case 1: add = left; break;
                        case 2: add = up; break;
                        case 3: add = (left + up) / 2; break;
                        case 4:
                            int pa = Math.Abs(up - ul), pb = Math.Abs(left - ul), pc = Math.Abs(left + up - 2 * ul);
                            add = pa <= pb && pa <= pc ? left : pb <= pc ? up : ul;
                            break;
                        default: add = 0; break;
                    }
                    cur[i] = (byte)(cur[i] + add);
                }
                for (int x = 0; x < w; x++)
                    bmp.Pixels[y * w + x] = ToArgb(cur, x, depth, colorType, channels, palette, trns);
                var t = prev; prev = cur; cur = t;
            }
            return bmp;
        }

        static int Sample(byte[] row, int index, int depth)
        {
            switch (depth)
            {
                case 16: return row[index * 2];
                case 8: return row[index];
                default:
                    int bitPos = index * depth;
                    int v = (row[bitPos / 8] >> (8 - depth - bitPos % 8)) & ((1 << depth) - 1);
                    return v;
            }
        }

        static int ToArgb(byte[] row, int x, int depth, int colorType, int channels, byte[] palette, byte[] trns)
        {
            int scale(int v) => depth >= 8 ? v : v * 255 / ((1 << depth) - 1);
            int r, g, b, a = 255;
            switch (colorType)
            {
                case 3:
                    int idx = Sample(row, x, depth);
                    r = palette[idx * 3]; g = palette[idx * 3 + 1]; b = palette[idx * 3 + 2];
                    if (trns != null && idx < trns.Length) a = trns[idx];
                    break;
                // A tRNS chunk is applied only to palette images here. A transparent grey or RGB
                // colour key, which Android's decoder makes transparent, keeps alpha 255 in this
                // stub.
                case 0:
                    r = g = b = scale(Sample(row, x, depth));
                    break;
                case 4:
                    r = g = b = Sample(row, x * 2, depth); a = Sample(row, x * 2 + 1, depth);
                    break;
                case 2:
                    r = Sample(row, x * 3, depth); g = Sample(row, x * 3 + 1, depth); b = Sample(row, x * 3 + 2, depth);
                    break;
                default:
                    r = Sample(row, x * 4, depth); g = Sample(row, x * 4 + 1, depth); b = Sample(row, x * 4 + 2, depth); a = Sample(row, x * 4 + 3, depth);
                    break;
            }
            return (a << 24) | (r << 16) | (g << 8) | b;
        }
    }

    /// <summary>Advance widths (per 1000 units of text size) of the standard PDF fonts Helvetica and Helvetica-Bold, ASCII 32..126.</summary>
    internal static class FontMetrics
    {
        static readonly short[] Regular =
        {
            278,278,355,556,556,889,667,191,333,333,389,584,278,333,278,278,
            556,556,556,556,556,556,556,556,556,556,278,278,584,584,584,556,
            1015,667,667,722,722,667,611,778,722,278,500,667,556,833,722,778,
            667,778,722,667,611,722,667,944,667,667,611,278,278,278,469,556,
            333,556,556,500,556,556,278,556,556,222,222,500,222,833,556,556,
            556,556,333,500,278,556,500,722,500,500,500,334,260,334,584
        };

        static readonly short[] BoldW =
        {
            278,333,474,556,556,889,722,238,333,333,389,584,278,333,278,278,
            556,556,556,556,556,556,556,556,556,556,333,333,584,584,584,611,
            975,722,722,722,722,667,611,778,722,278,556,722,611,833,722,778,
            667,778,722,667,611,722,667,944,667,667,611,333,278,333,584,556,
            333,556,611,556,611,556,333,611,611,278,278,556,278,889,611,611,
            611,611,389,556,333,611,556,778,556,556,500,389,280,389,584
        };

        internal static float Width(string text, bool bold)
        {
            var table = bold ? BoldW : Regular;
            float total = 0;
            foreach (char ch in text)
            {
                char c = BaseLetter(ch);
                total += c >= 32 && c <= 126 ? table[c - 32] : 556;
            }
            return total;
        }

        // Accented letters take the width of their base letter.
        static char BaseLetter(char c)
        {
            if (c < 128) return c;
            string d = c.ToString().Normalize(System.Text.NormalizationForm.FormD);
            return d.Length > 0 && d[0] < 128 ? d[0] : c;
        }
    }
}

namespace Android.Graphics.Drawables
{
    // Namespace imported by the app; no type of it is used.
    public abstract class Drawable : Java.Lang.Object { }
}
