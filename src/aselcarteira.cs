/*
 * Lists the wallets and returns the tapped one through publico. pcarteira gets its Carteira
 * number, and ncarteira and scarteira get its trimmed description and Sigla. pcarteira is set to 0
 * on open, so leaving through the back text view, or any other way without a tap, reports no
 * choice.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DaltaTro.Resources.DataHelper;

namespace DaltaTro
{
    [Activity(Label = "Carteiras")]

    public class aselcarteira : Activity
    {
        ListView lc;
        IList<Carteiras> lista;
        TextView tvoltar;
        DaltaTro.Resources.DataHelper.MeuDB db = new DaltaTro.Resources.DataHelper.MeuDB();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.aselcarteira);

            publico.pcarteira = 0;

            lc = FindViewById<ListView>(Resource.Id.listView1);

            lista = db.ListarCarteiras();

            lc.Adapter = new CarteiraRowAdapter(this, lista);
            lc.ItemClick += CarteiraClick;

            tvoltar = FindViewById<TextView>(Resource.Id.textView3);
            tvoltar.Click += (s, e) =>
            {
                this.Finish();
                return;
            };
        }

        private void CarteiraClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Positions index lista, the same list the adapter shows.
            publico.pcarteira = lista[e.Position].Carteira;
            publico.ncarteira = lista[e.Position].Descricao.Trim();
            publico.scarteira = lista[e.Position].Sigla.Trim();
            this.Finish();
            GC.Collect();
        }
    }
}
