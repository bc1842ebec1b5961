using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using DaltaTro.Resources.DataHelper;

namespace DaltaTro
{
    /// <summary>
    /// Accounts receivable: the customer is chosen in aClientes, a tap on one of the open accounts
    /// fills the amount still open, and Receber takes the wallet from aselcarteira and stores the
    /// receipt. arecebimentos lists the receipts and cancels them.
    /// </summary>
    [Activity(Label = "Contas a Receber",ScreenOrientation=ScreenOrientation.Portrait)]
    public class acontas : Activity
    {
        //Controles---------------
        TextView tvoltar;
        Button bCliente;
        TextView tNomeCli;
        TextView tTotal;
        EditText etvalor;
        Button bReceber;
        TextView tErro;
        ListView lv;

        IList<Contas> lista;
        IList<VerRecbtos> linhas;
        long cliente;
        /// <summary>
        /// The account tapped last, null until one is tapped.
        /// </summary>
        Contas conta;

        DaltaTro.Resources.DataHelper.MeuDB db = new DaltaTro.Resources.DataHelper.MeuDB();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.acontas);
            try
            {
                tvoltar = FindViewById<TextView>(Resource.Id.tvoltar);
                tvoltar.Click += (s, e) => {
                    Finish();
                };
                tNomeCli = FindViewById<TextView>(Resource.Id.txtNomeCli);
                tTotal = FindViewById<TextView>(Resource.Id.tTotal);
                etvalor = FindViewById<EditText>(Resource.Id.txtValor);
                tErro = FindViewById<TextView>(Resource.Id.tErro);

                bCliente = FindViewById<Button>(Resource.Id.btncliente);
                bCliente.Click += (s, e) => {
                    Intent i = new Intent(this, typeof(aClientes));
                    StartActivityForResult(i, 1);
                };

                bReceber = FindViewById<Button>(Resource.Id.bReceber);
                bReceber.Click += this.ReceberClick;

                lv = FindViewById<ListView>(Resource.Id.listContas);
                lv.ItemClick += this.ContaClick;
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Request 1 is aClientes, which leaves the customer in publico.pcliente/ncliente; request
        /// 2 is aselcarteira, which leaves pcarteira at 0 when the user backed out.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == 1)
            {
                // ListarContas(0) would list every account of every customer.
                if (publico.pcliente == 0)
                    return;

                cliente = publico.pcliente;
                tNomeCli.Text = publico.ncliente;
                MontarLista();
                return;
            }

            if (requestCode == 2)
            {
                if (publico.pcarteira != 0)
                    Receber();

                return;
            }
        }

        private void MontarLista()
        {
            try
            {
                conta = null;
                etvalor.Text = "";
                linhas = new List<VerRecbtos>();
                lista = db.ListarContas(cliente);
                if (db.resultado != "OK")
                {
                    tErro.Text = "MontarLista - " + db.resultado;
                    return;
                }

                // Each open account in the receipts row: account number, customer, due date and
                // the amount still open.
                for (int i = 0; i < lista.Count; i++)
                {
                    VerRecbtos r = new VerRecbtos();
                    r.id = lista[i].Id;
                    r.cliente = tNomeCli.Text;
                    r.data = lista[i].Vencto;
                    r.valor = lista[i].VlrSaldo - lista[i].VlrPago;
                    linhas.Add(r);
                }
                lv.Adapter = new RecbtosRowAdapter(this, linhas);

                tTotal.Text = "Total em aberto: R$ " + db.TotalAberto(cliente).ToString("###,##0.00");
            }
            catch (Exception ex)
            {
                tErro.Text = "Montar Lista: " + ex.Message;
            }
        }

        /// <summary>
        /// Picks the account and offers the amount still open, which may be typed lower for a
        /// partial receipt.
        /// </summary>
        private void ContaClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            conta = lista[e.Position];
            etvalor.Text = (conta.VlrSaldo - conta.VlrPago).ToString("0.00");
        }

        private void ReceberClick(object sender, EventArgs e)
        {
            try
            {
                if (conta == null)
                {
                    Toast.MakeText(this, "Selecione uma conta.", ToastLength.Long).Show();
                    return;
                }
                Intent i = new Intent(this, typeof(aselcarteira));
                StartActivityForResult(i, 2);
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Stores the receipt and adds it to the account: the inverse of arecebimentos.Cancelar.
        /// An amount that reaches what is open settles the account (modo and Status "Q"), which
        /// leaves the open list; a smaller one is partial (modo "P") and keeps it open ('A').
        /// </summary>
        private void Receber()
        {
            try
            {
                // A blank or non-numeric amount throws here and is shown as a toast; a zero amount
                // saves nothing.
                double valor = double.Parse(etvalor.Text);
                if (valor == 0)
                    return;

                string modo = "P";
                string status = "A";
                if (Math.Round(valor, 2) >= Math.Round(conta.VlrSaldo - conta.VlrPago, 2))
                {
                    modo = "Q";
                    status = "Q";
                }

                Recebimentos r = new Recebimentos();
                r.id = conta.Id;
                r.data = DateTime.Now;
                r.valor = valor;
                r.carteira = publico.pcarteira;
                r.obs = publico.ncarteira;
                r.modo = modo;
                r.uid = Guid.NewGuid().ToString().Trim();

                if (!db.IncluirRecbto(r))
                {
                    Toast.MakeText(this, "RC: " + db.resultado, ToastLength.Long).Show();
                    Toast.MakeText(this, "RC: " + db.resultado, ToastLength.Long).Show();
                    return;
                }

                // db.con is the connection IncluirRecbto just opened.
                db.con.Execute("UPDATE Contas SET VlrPago = VlrPago + ?, Status = ? WHERE (Id = ?);", valor, status, conta.Id);

                Toast.MakeText(this, "Recebido R$ " + valor.ToString("0.00") + " em " + publico.ncarteira, ToastLength.Long).Show();
                MontarLista();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }
    }
}
