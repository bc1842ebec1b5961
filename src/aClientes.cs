/*
 * Lists customers that match a filter and lets the user either pick one or open the customer
 * editor. A tap stores the customer's code and name in preferences and in publico, looks up the
 * customer's price type and closes the screen. A long tap or the new button sets the "cliente"
 * preference and starts the editor for a result. Every rebuild goes through MontarLista, which
 * turns database rows into ClienteRow items shown by a fresh ClienteRowAdapter.
 */
using System;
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


namespace DaltaTro
{
    [Activity(Label = "Selecionar Clientes",ScreenOrientation=ScreenOrientation.Portrait)]
	
	public class aClientes : Activity
	{
        MeuDB db = new MeuDB();
        IList<Clientes> clientes;
        /// <summary>
        /// Item positions from the ListView index clirow, which MontarLista fills in the same order
        /// as clientes.
        /// </summary>
        IList<ClienteRow> clirow;
        TextView tErro;
        Button bLoc;
        Button bNovo;
        EditText tFiltro;
        ListView listCli;
        TextView tvoltar;
        ISharedPreferences config;
        ISharedPreferencesEditor editar;

        protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Clientes);
            config = PreferenceManager.GetDefaultSharedPreferences(this);
            tvoltar = FindViewById<TextView>(Resource.Id.tvoltar);
            tvoltar.Click += (s, e) => {
                Finish();
            };
            tErro = FindViewById<TextView>(Resource.Id.tErro);
            bLoc = FindViewById<Button>(Resource.Id.bLoc);
            // Applies the text typed so far and then clears the box; the list stays filtered until
            // the next rebuild.
            bLoc.Click += (s, e) => {
                MontarLista();
                listCli.Adapter = new ClienteRowAdapter(this, clirow);
                tFiltro.Text = "";
            };
            bNovo = FindViewById<Button>(Resource.Id.bNovo);
            bNovo.Click += NovoClick;
            // tFiltro and listCli have to be found before MontarLista runs below, because it reads
            // the filter box; the handlers above use them only once clicked.
            tFiltro = FindViewById<EditText>(Resource.Id.tFiltro);
            listCli = FindViewById<ListView>(Resource.Id.listCli);
            try
            {
                MontarLista();
                listCli.Adapter = new ClienteRowAdapter(this, clirow);
                listCli.ItemLongClick += (s, e) => {
                    SelecionarCliente(e.Position);
                };
                listCli.ItemClick += (s, e) => {
                    ClickCliente(e.Position);
                };
            }
            catch (Exception e)
            {
                tErro.Text = "Erro (Main): " + e.Message;
            }
        }

        private void NovoClick(object sender, EventArgs e)
        {
            try
            {
                Intent i = new Intent(this, typeof(aEdCliente));
                editar = config.Edit();
                // Code 0 goes to the editor in place of an existing customer's code. Request 1
                // tells this apart from editing (request 2), though OnActivityResult treats both
                // alike.
                editar.PutLong("cliente", 0);
                editar.Apply();
                StartActivityForResult(i, 1);
            }
            catch (Exception erro)
            {
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
            }
        }

        private void SelecionarCliente(int posicao)
        {
            try
            {
                ClienteRow row = clirow[posicao];
                Intent i = new Intent(this, typeof(aEdCliente));
                editar = config.Edit();
                // row.id is zero-padded text, so "000042" is read back as 42.
                editar.PutLong("cliente", Convert.ToInt32(row.id));
                editar.Apply();
                StartActivityForResult(i, 2);
            }
            catch (Exception erro)
            {
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
            }
        }

        private void ClickCliente(int posicao)
        {
            try
            {
                ClienteRow row = clirow[posicao];
                editar = config.Edit();
                editar.PutLong("cliente", Convert.ToInt32(row.id));
                editar.PutString("nomecli", row.nome.Trim());
                editar.Apply();
                // The choice is kept in publico as well as in preferences.
                publico.pcliente = long.Parse(row.id);
                publico.ncliente = row.nome.Trim();
                Clientes CLI = db.LocalizarUmCliente(publico.pcliente);
                // The price type defaults to "V" and is replaced by the customer's Preco only when
                // the lookup finds the customer.
                publico.tipoprecoc = "V";
                if (CLI != null)
                {
                    publico.tipoprecoc = CLI.Preco.Trim();
                }
                
                this.Finish();

            }
            catch (Exception erro)
            {
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
            }
        }

        private void MontarLista()
        {
            int i = 0;
            try
            {
                // A new list is made on each call, so when the query fails the adapter gets an
                // empty list and the old rows vanish.
                clirow = new List<ClienteRow>();
                ClienteRow row;
                string filtro = tFiltro.Text.Trim();
                clientes = db.ListarClientes(filtro);
                // Database errors arrive through db.resultado rather than as exceptions; any value
                // other than "OK" stops the build.
                if (db.resultado != "OK")
                {
                    tErro.Text = "MontarLista - " + db.resultado;
                    return;
                }
                for (i = 0; i <= clientes.Count - 1; i++)
                {
                    row = new ClienteRow();
                    // Six-digit zero padding turns customer 42 into "000042"; later parsing relies
                    // on this text holding only digits.
                    row.id = string.Format("{0:000000}", clientes[i].Cliente);
                    row.nome = clientes[i].Nome.Trim();
                    row.fant = clientes[i].Fantasia.Trim();
                    clirow.Add(row);
                }
            }
            catch (Exception erro)
            {
                tErro.Text = "Montar Lista: " + erro.Message;
            }
        }
                  


        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                // The filter is cleared first, so the full list comes back after the editor
                // closes, whatever its result code.
                tFiltro.Text = "";
                MontarLista();
                listCli.Adapter = new ClienteRowAdapter(this, clirow);
            }
            catch (Exception erro)
            {
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
                Toast.MakeText(this, erro.Message, ToastLength.Long).Show();
            }
        }


    }
}
