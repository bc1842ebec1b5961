/*
 * Shows the issued note for the sale code held in publico.cvenda. It loads that sale's record,
 * decodes the record's base64 PDF into a file under the personal folder, and hands the file to the
 * system viewer through Xamarin.Essentials. The sale code is reset to zero whether or not a note
 * is found, so the next opening needs a fresh code.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace DaltaTro
{
    [Activity(Label = "Ver Nota Emitida", ScreenOrientation = ScreenOrientation.Portrait)]
    public class avernf : Activity
    {
        private DaltaTro.Resources.DataHelper.MeuDB db = new DaltaTro.Resources.DataHelper.MeuDB();
        TextView tfechar;
        WebView wnf;
        VendasNota vn;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.avernf);
            tfechar = FindViewById<TextView>(Resource.Id.tfechar);
            // Tapping the close label finishes the activity and returns to the screen that started
            // it.
            tfechar.Click += delegate {
                Finish();
            };
            wnf = FindViewById<WebView>(Resource.Id.wnf);
            wnf.Settings.AllowContentAccess = true;
            wnf.Settings.AllowFileAccess = true;
            // A null result means no stored note for this sale, so nothing is written or opened.
            vn = db.LocalizarNota(publico.cvenda);
            if (vn == null)
            {
                publico.cvenda = 0;
            }
            else
            {
                publico.cvenda = 0;
                // Throws FormatException if the stored text is not valid base64, before any file
                // is created.
                byte[] pdf = Convert.FromBase64String(vn.pdf); // salvar o documento no diretório
                // FileMode.Create overwrites any earlier vernota.pdf, so each viewing replaces the
                // last file; the PDF subfolder must already exist or FileStream throws
                // DirectoryNotFoundException.
                string pdfLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "PDF/vernota.pdf");
                // to get the location where our pdf file will store
                FileStream stream = new FileStream(pdfLocation, FileMode.Create); // Code to Write the pdf file
                // Wait blocks until the bytes are written and the stream is closed, so the viewer
                // never opens a partly written file.
                Task.Run(() =>
                {
                    BinaryWriter writter = new BinaryWriter(stream);
                    writter.Write(pdf, 0, pdf.Length);
                    writter.Flush();
                    writter.Close();
                    stream.Close();
                    stream.Dispose();
                    return;
                }).Wait();

                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(4000);
                    return;
                }).Wait();

                // The viewer opens in the background; a failure to open the file is shown as a toast.
                Xamarin.Essentials.Launcher.OpenAsync(new Xamarin.Essentials.OpenFileRequest
                {
                    File = new Xamarin.Essentials.ReadOnlyFile(pdfLocation)
                }).ContinueWith(t => RunOnUiThread(() => Toast.MakeText(this, t.Exception.InnerException.Message, ToastLength.Long).Show()),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }
    }
}
