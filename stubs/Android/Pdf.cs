// Stand-in of the Android host: Android.Graphics.Pdf, writing a plain PDF (Helvetica text, lines and boxes) of what was drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Android.Graphics.Pdf
{
    public class PdfDocument : Java.Lang.Object
    {
        readonly List<Page> pages = new List<Page>();

        public PdfDocument() { }

        /// <summary>
        /// Android throws IllegalStateException when a page is started before the previous one is
        /// finished or after Close; this stub checks neither.
        /// </summary>
        public Page StartPage(PageInfo pageInfo) => new Page(pageInfo);

        /// <summary>
        /// Android rejects a page that is already finished; here every call appends, so a page
        /// finished twice is written twice.
        /// </summary>
        public void FinishPage(Page page) { pages.Add(page); }

        /// <summary>
        /// Android's WriteTo after Close throws IllegalStateException; here it writes a PDF with no
        /// pages.
        /// </summary>
        public void Close() { pages.Clear(); }

        /// <summary>Writes the finished pages as a PDF 1.4 file.</summary>
        public void WriteTo(Stream stream)
        {
            var w = new PdfWriter();
            // objects 1 catalog, 2 pages, 3 Helvetica, 4 Helvetica-Bold, then page + content per page
            int n = pages.Count;
            var kids = new StringBuilder();
            for (int i = 0; i < n; i++) kids.Append(5 + 2 * i).Append(" 0 R ");
            w.Object(1, "<< /Type /Catalog /Pages 2 0 R >>");
            w.Object(2, "<< /Type /Pages /Kids [" + kids + "] /Count " + n + " >>");
            w.Object(3, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            w.Object(4, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < n; i++)
            {
                var page = pages[i];
                int pageObj = 5 + 2 * i, contentObj = pageObj + 1;
                w.Object(pageObj, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + page.Info.PageWidth + " " + page.Info.PageHeight + "]" +
                                  " /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents " + contentObj + " 0 R >>");
                w.Stream(contentObj, Content(page));
            }
            w.Finish(stream, 1);
        }

        static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        static string Rgb(Color c) =>
            F(c.R / 255f) + " " + F(c.G / 255f) + " " + F(c.B / 255f);

        static byte[] Content(Page page)
        {
            float h = page.Info.PageHeight;
            var body = new MemoryStream();
            void Put(string s) { var b = Encoding.ASCII.GetBytes(s); body.Write(b, 0, b.Length); }
            foreach (var op in page.Canvas.Ops)
            {
                switch (op.Kind)
                {
                    case Canvas.OpKind.Text:
                        Put(Rgb(op.Color) + " rg BT /" + (op.Bold ? "F2 " : "F1 ") + F(op.Size) + " Tf " +
                            F(op.Sx) + " 0 0 " + F(op.Sy) + " " + F(op.X1) + " " + F(h - op.Y1) + " Tm (");
                        var text = PdfText(op.Text);
                        body.Write(text, 0, text.Length);
                        Put(") Tj ET\n");
                        break;
                    case Canvas.OpKind.Line:
                        Put(Rgb(op.Color) + " RG 0 w " + F(op.X1) + " " + F(h - op.Y1) + " m " + F(op.X2) + " " + F(h - op.Y2) + " l S\n");
                        break;
                    case Canvas.OpKind.Rect:
                        string box = F(op.X1) + " " + F(h - op.Y2) + " " + F(op.X2 - op.X1) + " " + F(op.Y2 - op.Y1) + " re ";
                        Put(op.Stroke ? Rgb(op.Color) + " RG 0 w " + box + "S\n" : Rgb(op.Color) + " rg " + box + "f\n");
                        break;
                }
            }
            return body.ToArray();
        }

        // A PDF string in WinAnsi (Latin-1 for accented letters), with ( ) \ escaped.
        static byte[] PdfText(string s)
        {
            var o = new List<byte>(s.Length);
            foreach (char c in s)
            {
                if (c == '(' || c == ')' || c == '\\') { o.Add((byte)'\\'); o.Add((byte)c); }
                else if (c < 32) o.Add((byte)' ');
                else if (c < 127 || (c >= 160 && c <= 255)) o.Add((byte)c);
                else o.Add((byte)'?');
            }
            return o.ToArray();
        }

        public sealed class PageInfo
        {
            internal readonly int PageWidth, PageHeight, PageNumber;

            PageInfo(int w, int h, int number) { PageWidth = w; PageHeight = h; PageNumber = number; }

            public sealed class Builder : Java.Lang.Object
            {
                readonly int w, h, number;
                /// <summary>
                /// Android's Builder throws on a non-positive size or negative page number; this
                /// one keeps any values.
                /// </summary>
                public Builder(int pageWidth, int pageHeight, int pageNumber) { w = pageWidth; h = pageHeight; number = pageNumber; }
                public PageInfo Create() => new PageInfo(w, h, number);
            }
        }

        public sealed class Page
        {
            internal readonly PageInfo Info;
            internal Page(PageInfo info) { Info = info; Canvas = new Canvas(); }
            public Canvas Canvas { get; }
        }

        /// <summary>Numbered objects, cross-reference table and trailer.</summary>
        sealed class PdfWriter
        {
            readonly MemoryStream buf = new MemoryStream();
            readonly SortedDictionary<int, long> offsets = new SortedDictionary<int, long>();

            public PdfWriter() { Raw("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n"); }

            void Raw(string s) { var b = Encoding.GetEncoding(28591).GetBytes(s); buf.Write(b, 0, b.Length); }

            public void Object(int num, string dict)
            {
                offsets[num] = buf.Position;
                Raw(num + " 0 obj\n" + dict + "\nendobj\n");
            }

            public void Stream(int num, byte[] data)
            {
                offsets[num] = buf.Position;
                Raw(num + " 0 obj\n<< /Length " + data.Length + " >>\nstream\n");
                buf.Write(data, 0, data.Length);
                Raw("\nendstream\nendobj\n");
            }

            public void Finish(Stream output, int root)
            {
                long xref = buf.Position;
                int size = offsets.Count + 1;
                var sb = new StringBuilder();
                sb.Append("xref\n0 ").Append(size).Append('\n');
                sb.Append("0000000000 65535 f \n");
                foreach (var kv in offsets) sb.Append(kv.Value.ToString("0000000000")).Append(" 00000 n \n");
                sb.Append("trailer\n<< /Size ").Append(size).Append(" /Root ").Append(root).Append(" 0 R >>\n");
                sb.Append("startxref\n").Append(xref).Append("\n%%EOF\n");
                Raw(sb.ToString());
                buf.Position = 0;
                buf.CopyTo(output);
            }
        }
    }
}
