/*
 * Captures a signature drawn on a pad and hands it back as a Base64 PNG string in
 * publico.b64assinado. That field is emptied on opening and on cancel, so a caller finds an empty
 * string unless the signature was saved.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Net;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Java.IO;
using Java.Math;
using DaltaTro.Resources.DataHelper;
using Xamarin.Controls;
using System.IO;


namespace DaltaTro
{
	[Activity(Label = "Capturar Assinatura", ScreenOrientation = ScreenOrientation.Landscape)]

    public class aassinatura : Activity
	   
	{
		SignaturePadView padview;
        Button gravar;
        Button cancelar;

        protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.picture);
			padview = FindViewById<SignaturePadView>(Resource.Id.signaturePad);
			gravar = FindViewById<Button>(Resource.Id.gravar);
            cancelar = FindViewById<Button>(Resource.Id.cancelar);
            cancelar.Click += CancelarClick;
            gravar.Click += GravarClick;
            publico.b64assinado = "";
        }

        private void CancelarClick(object sender, EventArgs e)
        {
            publico.b64assinado = "";
            Finish();
        }

        private async void GravarClick(object sender, EventArgs e)
        {
            MemoryStream stream = new MemoryStream();
            // The image is taken from the pad before the five-second wait and encoded after it.
            Bitmap image = padview.GetImage(true,true);
            // The pause runs off the UI thread, so the screen keeps drawing and answering.
            await System.Threading.Tasks.Task.Delay(5000);
            // PNG is lossless, so the quality value 100 does not change the output.
            image.Compress(Bitmap.CompressFormat.Png, 100, stream);
            stream.Seek(0, SeekOrigin.Begin);
            // ToArray copies the whole buffer, whatever the stream position.
            byte[] bitmapData = stream.ToArray();
            publico.b64assinado = Convert.ToBase64String(bitmapData);
            Finish ();
		}
	}
}     
