/*
 * Browses a product group one product at a time: it reads the group from the "grupocat" preference
 * and hands a chosen product code back through the "produto" preference. The position indice and
 * the last valid index tamanho are shared by the buttons, the image touch zones and the search
 * dialog. Each of these moves or resets indice and then calls MontarTela, which asks the database
 * for the product at that position under the current search text and draws it. Photos are decoded
 * from Base64 and scaled to the screen width, and a tap in the middle of the photo switches
 * between the product's two photos.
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
using Android.Preferences;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Java.IO;
using Java.Math;
using DaltaTro.Resources.DataHelper;
using System.Collections.Generic;
using System.Data;

namespace DaltaTro
{
    [Activity(Label = "Catálogo de Produtos",ScreenOrientation=ScreenOrientation.Portrait)]
	
	public class ACatalogo : Activity
	   
	{
        MeuDB db = new MeuDB();
        funcoes f =new funcoes();
        ISharedPreferences config;
        ISharedPreferencesEditor editar;
        /// <summary>
        /// grupo and pesquisarpor go to both the count and the fetch, so whenever either changes,
        /// tamanho and indice have to be recomputed with it.
        /// </summary>
        string grupo = "";
        string pesquisarpor;
        Button bNAnt;
        Button bNSel;
        Button bNProx;
        Button bNUlt;
        TextView tCProd;
        TextView tDProd;
        TextView tPProd;
        ImageView tIProd;
        TextView tvoltar;
        /// <summary>
        /// Only the first row of dspr is ever read; it is the product now on screen.
        /// </summary>
        List<Produtos> dspr;
        /// <summary>
        /// indice is a zero-based position within the filtered group.
        /// </summary>
        int indice;
        int tamanho;
        float x;
        /// <summary>
        /// The touch zone is judged by where the finger went down, kept here between the Down and
        /// Up events.
        /// </summary>
        float xinicio;
        float xfinal;
        /// <summary>
        /// qimg is 1 while Image1 is shown and 0 while the main photo Imagem (or no photo) is
        /// shown.
        /// </summary>
        int qimg;
        

        protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Catalogo);
            pesquisarpor = "";
            bNAnt = FindViewById<Button> (Resource.Id.bNAnt);
            bNSel = FindViewById<Button> (Resource.Id.bNSel);
            bNProx = FindViewById<Button> (Resource.Id.bNProx);
            bNUlt = FindViewById<Button> (Resource.Id.bNUlt);
            tvoltar = FindViewById<TextView>(Resource.Id.tvoltar);
            tvoltar.Click += (s, e) => {
                Finish();
            };
            tCProd = FindViewById<TextView>(Resource.Id.tCProd); // liga os componentes
            tDProd = FindViewById<TextView>(Resource.Id.tDProd);
            tPProd = FindViewById<TextView>(Resource.Id.tPProd);
            tIProd = FindViewById<ImageView>(Resource.Id.tIProd);
            tIProd.Touch += (s, e) => {  
                x = e.Event.GetX();
                // Mask strips the pointer index bits, so Down and Up still compare equal when
                // other fingers are on the view.
                MotionEventActions acao = e.Event.Action & MotionEventActions.Mask;
                TocarImagem(x,acao);
            };
            // Clears "produto" on entry, so a caller reading it after this screen closes gets 0
            // unless Selecionar stores a code.
            config = PreferenceManager.GetDefaultSharedPreferences(this);
            editar = config.Edit();
            editar.PutLong("produto",0);
            editar.Apply();

            grupo = config.GetString("grupocat", ""); ;
            indice = 0; // inicia com o primeiro
            // tamanho becomes the last valid index among the group's products that match the search,
            // so an empty group gives -1 and the wrap-around code keeps indice at 0.
            tamanho = db.QtosProdutosGrupo(grupo, pesquisarpor);
            tamanho--;
            // The handler named Ultimo opens the search dialog; it does not jump to the last
            // product.
            bNAnt.Click += Anterior;
            bNProx.Click += Proximo;
            bNUlt.Click += Ultimo;
            bNSel.Click += Selecionar;
            // A long press on the select button opens the product editor instead of selecting.
            bNSel.LongClick += (s,e) => {
                ItemLongClick();
            };
            MontarTela();

        }

        private void ItemLongClick()
        {
            editar = config.Edit();
            // Uses the product on screen; dspr keeps it when a search finds nothing, and is null
            // only while nothing has been listed yet, when there is no product to open.
            if (dspr == null)
                return;
            editar.PutLong("produto",dspr[0].Produto); // pega o codigo selecionado
            editar.Apply();
            Intent i = new Intent(this, typeof(aEdProduto));
            StartActivity(i);

        }
        void TocarImagem(float px, MotionEventActions ac)
        {
            Single pxi=0;
            Single pxf=0;
            // The width is split into three equal zones: on a 1080-pixel-wide screen, pxi is 360
            // and pxf is 720.
            Single ms = (System.Convert.ToInt16(Resources.DisplayMetrics.WidthPixels));
            ms = ms / 3;
            pxi = ms; ;
            pxf = ms + ms ;
            if (ac == MotionEventActions.Down)
            {
                xinicio = px;
            }
            // On release, the start point decides the action: below pxi steps back, above pxf
            // steps forward, and anything between toggles the photo. On 1080 pixels, a press
            // starting at x 100 goes back and one at 800 goes forward, wherever the finger is
            // lifted.
            if (ac == MotionEventActions.Up)
            {
                xfinal = px;
                if (xinicio < pxi)
                {
                    if (indice > 0)
                    {
                        indice--;
                    }
                    else
                    {
                        // Stepping back from the first product wraps to the last.
                        indice = tamanho;
                    }
                    MontarTela();
                }
                else
                {
                    if (xinicio > pxf)
                    {
                        if (indice < tamanho)
                        {
                            indice++;
                        }
                        else
                        {
                            indice = 0;
                        }
                        MontarTela();
                    }
                    else
                    {
                        AlterarImagem();
                    }
                }
                
            }
        }
        private void MontarTela()
        {
            try
            {
                GC.Collect();
                // The product at position indice is fetched; grupo and pesquisarpor select and
                // filter the list it is counted in.
                List<Produtos> lista = db.ListarProdutosGrupo(grupo, indice, pesquisarpor);
                if (lista == null)
                {
                    // On an error or no result the previous product stays on screen and dspr keeps
                    // its row; indice keeps the caller's new value, which the wrap-around keeps
                    // within the group's products.
                    return;
                }
                if (lista.Count < 1)
                {
                    return;

                }
                dspr = lista;

                // Resets the toggle so the next middle tap tries Image1 first.
                qimg = 0;
                tCProd.Text = string.Format("{0:000000}", dspr[0].Produto);
                tDProd.Text = dspr[0].Descricao.Trim();
                tPProd.Text = "R$ " + string.Format("{0:N2}", dspr[0].Preco1);
                // Clears the previous product's bitmap before the new one is decoded, so a product
                // without a photo shows nothing.
                tIProd.SetImageBitmap(null);
                if (dspr[0].Imagem.Trim() != "")
                {
                    Bitmap image;
                    float sca;
                    float h;
                    float w;
                    int i;

                    int width = Resources.DisplayMetrics.WidthPixels;
                    image = f.B64ToImagem(dspr[0].Imagem);
                    h = Convert.ToSingle(image.Height);
                    w = Convert.ToSingle(image.Width);
                    // The height follows the width ratio: an 800 by 600 photo on a 1080-pixel
                    // screen gives sca 1.333 and h 810, so it is drawn at 1080 by 810.
                    sca = (w / h);
                    h = Convert.ToSingle(width) / sca;
                    // Convert.ToInt16 rounds h to the nearest whole pixel.
                    i = System.Convert.ToInt16(h);
                    Bitmap escala = Bitmap.CreateScaledBitmap(image, width, i, true);
                    tIProd.SetImageBitmap(escala);
                    // The source is released at once to hold down memory between products, unless
                    // it is already screen-wide: the scaler then returns the source itself, which
                    // the ImageView now shows.
                    if (escala != image)
                    {
                        image.Recycle();
                        image.Dispose();
                    }
                }
                else
                {
                    tIProd.SetImageBitmap(null);
                }
                GC.Collect();

            }
            catch (Exception e)
            {
                // Reports the line of the first stack frame; without debug symbols,
                // GetFileLineNumber gives 0.
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
                System.Diagnostics.StackFrame sf = st.GetFrame(0);
                Toast.MakeText(this, "Linha: " + sf.GetFileLineNumber().ToString() + " - " + e.Message, ToastLength.Long).Show();
            }
        }
        private void AlterarImagem()
        {
            Bitmap image;
            float sca;
            float h;
            float w;
            int i;
            int ms;
            // Nothing has been listed yet, so there is no photo to switch.
            if (dspr == null)
                return;
            // If Image1 is empty, nothing changes and qimg stays 0, so middle taps do nothing for
            // a product without a second photo.
            if (qimg == 0)
            {
                if (dspr[0].Image1.Trim() != "")
                {
                     
                    ms = Resources.DisplayMetrics.WidthPixels;
                    image = f.B64ToImagem(dspr[0].Image1);
                    h = Convert.ToSingle(image.Height);
                    w = Convert.ToSingle(image.Width);
                    sca = (w / h);
                    h = Convert.ToSingle(ms) / sca;
                    i = System.Convert.ToInt16(h);
                    Bitmap escala = Bitmap.CreateScaledBitmap(image, ms, i, true);
                    tIProd.SetImageBitmap(escala);
                    // A screen-wide photo comes back as the source itself, which stays on screen.
                    if (escala != image)
                    {
                        image.Recycle();
                        image.Dispose();
                    }
                    qimg = 1;
                }
            }
            else
            {
                // If Imagem is empty, Image1 stays on screen and qimg stays 1.
                if (dspr[0].Imagem.Trim()!="")
                {
                    ms = Resources.DisplayMetrics.WidthPixels;
                    image = f.B64ToImagem(dspr[0].Imagem);
                    h = Convert.ToSingle(image.Height);
                    w = Convert.ToSingle(image.Width);
                    sca = (w / h);
                    h = Convert.ToSingle(ms) / sca;
                    i = System.Convert.ToInt16(h);
                    Bitmap escala = Bitmap.CreateScaledBitmap(image, ms, i, true);
                    tIProd.SetImageBitmap(escala);
                    // A screen-wide photo comes back as the source itself, which stays on screen.
                    if (escala != image)
                    {
                        image.Recycle();
                        image.Dispose();
                    }
                    qimg = 0;
                }
            }
            GC.Collect ();
        }
        void Primeiro(object sender, EventArgs e)
        {
            indice = 0;
            MontarTela();

        }
        void Anterior(object sender, EventArgs e)
        {
            // Same wrap-around as the left touch zone.
            if (indice > 0)
                indice--;
            else
            {
                indice = tamanho;
            }
            MontarTela();
        }
        void Proximo(object sender, EventArgs e)
        {
            // Past the last product it wraps to the first, as the right touch zone does.
            if (indice < tamanho)
                indice++;
            else
            {
                indice = 0;
            }
            MontarTela();
        }
        void Ultimo(object sender, EventArgs e)
        {
            // The search is cleared and the whole group recounted before the dialog opens.
            // Cancelling therefore keeps that full count with the old indice and does not redraw
            // until the next move.
            pesquisarpor = "";
            tamanho = db.QtosProdutosGrupo(grupo, pesquisarpor) - 1;
            View view = base.LayoutInflater.Inflate (Resource.Layout.cotText, null); 
            Android.App.AlertDialog.Builder alert = new AlertDialog.Builder(this); 
            alert.SetTitle("Pesquisar.");
            alert.SetView(view); 
            EditText tPesqPor;
            tPesqPor = (EditText)view.FindViewById(Resource.Id.txtdad);
            alert.SetNegativeButton("Cancelar",(senderAlert, args) => { 
                // Cancelling only disposes the builder; the dialog closes on its own.
                alert.Dispose(); 
            });
            alert.SetPositiveButton("Pesquisar", (senderAlert, args) => { 
                // The typed text is used as entered, without trimming.
                pesquisarpor =tPesqPor.Text; 
                // When nothing matches, tamanho becomes -1 and indice 0, so MontarTela keeps the
                // previous product and the wrap-around holds indice at 0.
                tamanho = db.QtosProdutosGrupo(grupo, pesquisarpor) - 1;
                indice = 0;
                MontarTela(); 
            }); 
            Dialog dialog = alert.Create();
            dialog.Show(); 

        }
        /// <summary>
        /// Writes the product code for the calling screen to read from preferences, then closes.
        /// With nothing listed the code stays 0, as when leaving through the back link.
        /// </summary>
        void Selecionar(object sender, EventArgs e)
        {
            if (dspr != null)
            {
                editar = config.Edit();
                editar.PutLong("produto", Convert.ToInt32(dspr[0].Produto)); // pega o codigo selecionado
                editar.Apply();
            }
            Finish ();
        }
    }
}
