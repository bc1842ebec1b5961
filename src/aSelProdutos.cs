using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Preferences;
using Android.Content.PM;
using DaltaTro.Resources.DataHelper;
using System.Collections.Generic;


namespace DaltaTro
{
    /// <summary>
    /// Lists products filtered by code, barcode or text. In mode "E" (publico.modoconsulta, set by
    /// the menu) it only shows them; in mode "V" (set by the sales screen) a tap writes the
    /// product code to pref produto and closes. A long press opens the product editor.
    /// </summary>
    [Activity(Label = "Produtos",ScreenOrientation=ScreenOrientation.Portrait)]

	public class aSelProdutos : Activity
	{
        MeuDB db = new MeuDB();
        IList<Produtos> produtos;
        IList<ProdRow> prodrow;
        TextView tErro;
        Button bLoc;
        EditText tFiltro;
        ListView listProd;
        TextView tvoltar;
        ISharedPreferences config;
        ISharedPreferencesEditor editar;

        protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.aselprodutos);
            config = PreferenceManager.GetDefaultSharedPreferences(this);
            // As in the catalogue, leaving through the back link reports no selection; only a tap
            // in mode "V" writes a real code.
            editar = config.Edit();
            editar.PutLong("produto", 0);
            editar.Apply();
            tvoltar = FindViewById<TextView>(Resource.Id.tvoltar);
            tvoltar.Click += (s, e) => {
                Finish();
            };
            tErro = FindViewById<TextView>(Resource.Id.tErro);
            tFiltro = FindViewById<EditText>(Resource.Id.tFiltro);
            listProd = FindViewById<ListView>(Resource.Id.listProd);
            bLoc = FindViewById<Button>(Resource.Id.bLoc);
            bLoc.Click += (s, e) => {
                MontarLista();
                listProd.Adapter = new ProdRowAdapter(this, prodrow, Resources.DisplayMetrics.WidthPixels);
                tFiltro.Text = "";
            };
            try
            {
                MontarLista();
                listProd.Adapter = new ProdRowAdapter(this, prodrow, Resources.DisplayMetrics.WidthPixels);
                listProd.ItemClick += (s, e) => {
                    Selecionar(e.Position);
                };
                listProd.ItemLongClick += (s, e) => {
                    ItemLongClick(e.Position);
                };
            }
            catch (Exception e)
            {
                tErro.Text = "Erro (Main): " + e.Message;
            }
        }

        /// <summary>
        /// In the query mode "E" a tap does nothing; otherwise the code goes to the calling screen
        /// through pref produto, as ACatalogo.Selecionar does.
        /// </summary>
        private void Selecionar(int posicao)
        {
            try
            {
                if (publico.modoconsulta == "E")
                    return;
                editar = config.Edit();
                editar.PutLong("produto", Convert.ToInt64(prodrow[posicao].produto));
                editar.Apply();
                Finish();
            }
            catch (Exception erro)
            {
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
            }
        }

        private void ItemLongClick(int posicao)
        {
            try
            {
                editar = config.Edit();
                editar.PutLong("produto", Convert.ToInt64(prodrow[posicao].produto));
                editar.Apply();
                Intent i = new Intent(this, typeof(aEdProduto));
                StartActivity(i);
            }
            catch (Exception erro)
            {
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
            }
        }

        private void MontarLista()
        {
            int i = new int();
            try
            {
                prodrow = new List<ProdRow>();
                ProdRow row;
                produtos = db.ListarProdutos(tFiltro.Text.Trim());
                // On a database error the list is left empty and the message shown.
                if (db.resultado != "OK")
                {
                    tErro.Text = "MontarLista - " + db.resultado;
                    return;
                }
                for (i = 0; i <= produtos.Count - 1; i++)
                {
                    row = new ProdRow();
                    row.produto = string.Format("{0:000000}", produtos[i].Produto);
                    row.desc = produtos[i].Descricao.Trim();
                    row.unid = produtos[i].Unidade.Trim();
                    row.preco1 = produtos[i].Preco1;
                    row.preco2 = produtos[i].Preco2;
                    row.disponivel = produtos[i].Disponivel;
                    row.imagem = produtos[i].Imagem;
                    prodrow.Add(row);
                }
            }
            catch (Exception erro)
            {
                tErro.Text = "Montar Lista: " + erro.Message;
            }
        }
    }
}
