/*
 * Attaches a camera photo to an existing product. FotografarClick first looks up the typed code,
 * so no photo is taken for an unknown product. It then awaits MediaPicker.CapturePhotoAsync,
 * copies the photo stream into memory and decodes it to a Bitmap. publico.BitmapTo64 turns that
 * into text, and db.AtualizarProduto saves the product. Each outcome is reported in tErro.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Content.PM;
using Xamarin.Essentials;
using DaltaTro.Resources.DataHelper;

namespace DaltaTro
{
    /// <summary>
    /// Takes a photo with the camera and stores it as the main image (Imagem) of the product whose
    /// code is typed, the image the catalogue shows.
    /// </summary>
    [Activity(Label = "Fotos de Produtos", ScreenOrientation = ScreenOrientation.Portrait)]
    public class capturafoto : Activity
    {
        MeuDB db = new MeuDB();
        TextView tvoltar;
        EditText tProduto;
        Button bFotografar;
        TextView tErro;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.capturafoto);
            tvoltar = FindViewById<TextView>(Resource.Id.tvoltar);
            tvoltar.Click += (s, e) => {
                Finish();
            };
            tProduto = FindViewById<EditText>(Resource.Id.EdFotoProd);
            tErro = FindViewById<TextView>(Resource.Id.tErro);
            bFotografar = FindViewById<Button>(Resource.Id.bFotografar);
            bFotografar.Click += FotografarClick;
        }

        /// <summary>
        /// async void lets this event handler await the camera; exceptions raised after an await
        /// still land in the catch below.
        /// </summary>
        private async void FotografarClick(object sender, EventArgs e)
        {
            try
            {
                // A blank or non-numeric code makes Convert.ToInt64 throw FormatException, which
                // ends in the catch with the message.
                Produtos pr = db.LocalizarUmProduto(Convert.ToInt64(tProduto.Text.Trim()));
                if (pr == null)
                {
                    tErro.Text = db.resultado;
                    return;
                }
                FileResult foto = await MediaPicker.CapturePhotoAsync();
                // No result when the camera was closed without a photo.
                if (foto == null)
                {
                    return;
                }
                MemoryStream ms = new MemoryStream();
                // The photo stream is closed as soon as it has been copied, and the bytes are
                // decoded from memory afterwards.
                using (Stream st = await foto.OpenReadAsync())
                {
                    st.CopyTo(ms);
                }
                byte[] dados = ms.ToArray();
                Bitmap imagem = BitmapFactory.DecodeByteArray(dados, 0, dados.Length);
                pr.Imagem = publico.BitmapTo64(imagem);
                if (!db.AtualizarProduto(pr))
                {
                    tErro.Text = db.resultado;
                    return;
                }
                tErro.Text = "Foto gravada...";
            }
            catch (Exception err)
            {
                tErro.Text = "Foto: " + err.Message;
            }
        }
    }
}
