/*
 * Shows every sale stored by MeuDB as a list of formatted rows and reopens a tapped one for
 * editing. OnCreate builds venrow through MontarLista and binds it with VendasRowAdapter. A tap
 * passes the sale's IdVenda through the shared preference "pedido" and starts aVendas for a
 * result. OnActivityResult rebuilds and rebinds the list when that screen returns. vendas and
 * venrow are filled side by side, one row per sale in the same order, so one list position indexes
 * both.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Preferences;
using Android.Content.PM;
using DaltaTro.Resources.DataHelper;
using System.Collections.Generic;


namespace DaltaTro
{
    /// <summary>
    /// Lists the sales on the device, newest first; a tap reopens the sale in the sales screen
    /// through pref pedido.
    /// </summary>
    [Activity(Label = "Vendas Realizadas",ScreenOrientation=ScreenOrientation.Portrait)]

	public class AVerVendas : Activity
	{
        /// <summary>
        /// One MeuDB serves the whole screen; after each call its resultado is "OK" on success or
        /// holds the message that MontarLista shows.
        /// </summary>
        MeuDB db = new MeuDB();
        /// <summary>
        /// Kept so AbrirVenda can map a tapped position back to its sale; each MontarLista call
        /// reassigns it.
        /// </summary>
        IList<Vendas> vendas;
        IList<VendasRow> venrow;
        TextView tErro;
        ListView listVendas;
        TextView tvoltar;
        ISharedPreferences config;
        ISharedPreferencesEditor editar;

        protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.avervendas);
            config = PreferenceManager.GetDefaultSharedPreferences(this);
            tvoltar = FindViewById<TextView>(Resource.Id.tvoltar);
            tvoltar.Click += (s, e) => {
                Finish();
            };
            tErro = FindViewById<TextView>(Resource.Id.tErro);
            listVendas = FindViewById<ListView>(Resource.Id.listVendas);
            try
            {
                MontarLista();
                // venrow is always a new list before anything can fail, so even a load that
                // stopped early binds an empty or partial list, with the message in tErro.
                listVendas.Adapter = new VendasRowAdapter(this, venrow);
                listVendas.ItemClick += (s, e) => {
                    AbrirVenda(e.Position);
                };
            }
            catch (Exception e)
            {
                tErro.Text = "Erro (Main): " + e.Message;
            }
        }

        /// <summary>
        /// A pedido other than 0 makes the sales screen reopen that sale instead of starting a new
        /// one.
        /// </summary>
        private void AbrirVenda(int posicao)
        {
            try
            {
                editar = config.Edit();
                // vendas[posicao] matches the tapped row because MontarLista adds rows in the
                // order of vendas; the value is stored before aVendas is started.
                editar.PutLong("pedido", vendas[posicao].IdVenda);
                editar.Apply();
                Intent i = new Intent(this, typeof(aVendas));
                // Request code 1 makes OnActivityResult run when aVendas closes, and that run
                // refreshes the list.
                StartActivityForResult(i, 1);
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
                venrow = new List<VendasRow>();
                VendasRow row;
                vendas = db.ListarVendas();
                if (db.resultado != "OK")
                {
                    tErro.Text = "MontarLista - " + db.resultado;
                    return;
                }
                // Runs zero times for an empty result, which leaves the list blank with no
                // message.
                for (i = 0; i <= vendas.Count - 1; i++)
                {
                    row = new VendasRow();
                    // Padded to six digits: IdVenda 42 shows as 000042, while a longer code such
                    // as 99000001 keeps all its digits.
                    row.id = string.Format("{0:000000}", vendas[i].IdVenda);
                    row.cliente = string.Format("{0:000000}", vendas[i].Cliente);
                    // The name is added when the customer is on the device.
                    Clientes cli = db.LocalizarUmCliente(vendas[i].Cliente);
                    // A customer not found on the device leaves only the padded code in the row.
                    if (cli != null)
                    {
                        row.cliente = row.cliente + " - " + cli.Nome.Trim();
                    }
                    row.data = vendas[i].Data.ToString("dd/MM/yyyy");
                    // Always two decimals, using the current culture's decimal separator: 12.5
                    // becomes 12.50.
                    row.total = vendas[i].VlrTotal.ToString("0.00");
                    venrow.Add(row);
                }
            }
            catch (Exception erro)
            {
                tErro.Text = "Montar Lista: " + erro.Message;
            }
        }

        /// <summary>
        /// Rebuilds the list after the sales screen returns, so a changed sale shows its new
        /// total.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                // Runs for any request or result code, a cancel included, so the list reloads
                // whenever the sales screen closes.
                MontarLista();
                listVendas.Adapter = new VendasRowAdapter(this, venrow);
            }
            catch (Exception erro)
            {
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
            }
        }
    }
}
