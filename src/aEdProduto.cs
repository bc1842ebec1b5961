/*
 * Loads the product coded in the pref "produto" into the form and saves edited prices back to it.
 * OnCreate applies publico.liberacusto and publico.liberapreco to visibility and enabling once,
 * before loading, so the flags as they stand when the screen opens hold for its whole life.
 * GravarClick parses both prices, writes them into the loaded pr and calls db.AtualizarProduto. It
 * closes the screen only on success.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Preferences;
using Android.Content.PM;
using DaltaTro.Resources.DataHelper;

namespace DaltaTro
{
    /// <summary>
    /// Shows the product whose code ACatalogo wrote in the pref "produto"; its prices can be
    /// changed only while the price release (publico.liberapreco, aConfig's menu) is on, and its
    /// cost is shown only while the cost release (publico.liberacusto) is on.
    /// </summary>
    [Activity(Label = "Produto", ScreenOrientation = ScreenOrientation.Portrait)]
    public class aEdProduto : Activity
    {
        MeuDB db = new MeuDB();
        Produtos pr;
        ISharedPreferences config;
        TextView tvoltar;
        TextView tCProd;
        TextView tDProd;
        EditText tPreco1;
        EditText tPreco2;
        TextView tCusto;
        Button bGravar;
        TextView tErro;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.aEdProduto);
            config = PreferenceManager.GetDefaultSharedPreferences(this);
            tvoltar = FindViewById<TextView>(Resource.Id.tvoltar);
            tvoltar.Click += (s, e) => {
                Finish();
            };
            tCProd = FindViewById<TextView>(Resource.Id.tCProd);
            tDProd = FindViewById<TextView>(Resource.Id.tDProd);
            tPreco1 = FindViewById<EditText>(Resource.Id.EdPrdPreco1);
            tPreco2 = FindViewById<EditText>(Resource.Id.EdPrdPreco2);
            tCusto = FindViewById<TextView>(Resource.Id.tPrdCusto);
            tCusto.Visibility = publico.liberacusto ? ViewStates.Visible : ViewStates.Gone;
            tErro = FindViewById<TextView>(Resource.Id.tErro);
            bGravar = FindViewById<Button>(Resource.Id.bGravar);
            bGravar.Click += GravarClick;
            tPreco1.Enabled = publico.liberapreco;
            tPreco2.Enabled = publico.liberapreco;
            // Disabling the button as well means GravarClick can only run while prices are
            // released.
            bGravar.Enabled = publico.liberapreco;
            try
            {
                // With no pref, code 0 is looked up; a null result shows db.resultado, leaves the
                // fields blank and keeps pr null.
                pr = db.LocalizarUmProduto(config.GetLong("produto", 0));
                if (pr == null)
                {
                    tErro.Text = db.resultado;
                    return;
                }
                tCProd.Text = string.Format("{0:000000}", pr.Produto);
                tDProd.Text = pr.Descricao.Trim();
                tPreco1.Text = pr.Preco1.ToString("0.00");
                tPreco2.Text = pr.Preco2.ToString("0.00");
                // Set whether or not the cost is visible; without the cost release the view simply
                // stays Gone.
                tCusto.Text = "Custo R$ " + pr.Custo.ToString("0.00");
            }
            catch (Exception e)
            {
                tErro.Text = "Erro (Main): " + e.Message;
            }
        }

        private void GravarClick(object sender, EventArgs e)
        {
            try
            {
                // An empty or non-numeric price throws FormatException into the catch; Preco1 may
                // already be changed in pr when Preco2 fails, but nothing reaches the database.
                pr.Preco1 = Convert.ToDouble(tPreco1.Text);
                pr.Preco2 = Convert.ToDouble(tPreco2.Text);
                if (!db.AtualizarProduto(pr))
                {
                    tErro.Text = db.resultado;
                    return;
                }
                Finish();
            }
            catch (Exception err)
            {
                tErro.Text = "Gravar: " + err.Message;
            }
        }
    }
}
