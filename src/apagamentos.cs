/*
 * Collects the payments for the current sale (publico.venda). Each payment pairs a wallet chosen
 * in aselcarteira with the amount typed in etvalor and, for credit wallets, an XML list of
 * installments. The wallet button starts aselcarteira (request 1), and its result leads to
 * NovoPagto. NovoPagto either stores the payment at once, asks apegadata for a due date (request
 * 11) or opens aparcelamento (request 2) to build installments. Every stored change ends by
 * finishing and restarting this screen, so OnCreate reloads the list and totals; Gravar turns the
 * list into a text summary in publico.vpagtos and closes.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using System.Xml;
using System.Xml.Serialization;
using DaltaTro.Resources.DataHelper;

namespace DaltaTro
{
    [Activity(Label = "apagamentos")]
    public class apagamentos : Activity
    {
        //Controles---------------
        TextView tvpagar;
        TextView tvpago;
        TextView tvtroco;
        EditText etvalor;
        Button btcarteira;
        Button btgravar;
        ListView lv;

        /// <summary>
        /// Payments of this sale, read in OnCreate. List positions match the adapter rows, and
        /// ApagarPagamento relies on that.
        /// </summary>
        IList<Pagamentos> lista;

        double vpago;
        double vtroco;
        ISharedPreferences config;

        Clientes cliatual;
        DaltaTro.Resources.DataHelper.MeuDB db = new DaltaTro.Resources.DataHelper.MeuDB();

        /// <summary>
        /// Set once apegadata has returned (request 11), so the next NovoPagto call uses
        /// publico.datasel instead of opening the picker again. CarteiraClick clears it.
        /// </summary>
        bool pegoudata;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.apagamentos);
            try
            {
                config = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
                // Cleared on every start, so the summary stays empty unless Gravar runs before the
                // screen closes.
                publico.vpagtos = "";

                //function to define controls
                tvpagar = FindViewById<TextView>(Resource.Id.textView3);
                tvpago = FindViewById<TextView>(Resource.Id.textView5);
                tvtroco = FindViewById<TextView>(Resource.Id.textView7);
                etvalor = FindViewById<EditText>(Resource.Id.blocoedit);

                btcarteira = FindViewById<Button>(Resource.Id.Button01);
                btcarteira.Click += this.CarteiraClick;

                cliatual = db.LocalizarUmCliente(publico.cliselecionado);

                btgravar = FindViewById<Button>(Resource.Id.Button02);
                btgravar.Click += this.Gravar;

                lv = FindViewById<ListView>(Resource.Id.listView1);

                //Textos
                lista = db.ListarPagamentos(publico.venda);

                tvpagar.Text = publico.vvalor.ToString("0.00");

                lv.Adapter = new PagtosRowAdapter(this, lista);
                lv.ItemLongClick += ApagarPagamento;

                Recalcular();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Picked values come back through publico, not the Intent, and resultCode is not checked.
        /// For request 1, publico.pcarteira stays 0 unless a wallet row was tapped, so leaving the
        /// wallet list adds nothing. For request 2, GravarPagto gets whatever installment XML
        /// publico.parcelas holds. Request 11 means the date picker closed, whether by OK or by
        /// cancel.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == 1)
            {
                if (publico.pcarteira != 0)
                    NovoPagto();

                return;
            }

            if (requestCode == 2)
            {
                GravarPagto(publico.parcelas.Trim());

                return;
            }

            if (requestCode == 11)
            {
                pegoudata = true;
                NovoPagto();
                return;
            }
        }

        //Salvar e retornar
        void Gravar(object sender, EventArgs e)
        {
            int i = 0;
            string s = "";
            // Builds one bracketed entry per payment, such as "(<wallet description> R$ 50.00 - 3
            // parcelas)", with the amount in "0.00" format. The count is the number of <par>
            // elements in the payment's stored XML, and a payment with no installments gets no
            // count. The trailing space is trimmed before the summary goes to publico.vpagtos.
            XmlDocument xdoc = new XmlDocument();

            try
            {
                for (i = 0; i < lista.Count; i++)
                {
                    Carteiras c = db.LocalizarUmaCarteira(lista[i].carteira);
                    s = s + "(" + c.Descricao + " R$ " + lista[i].valor.ToString("0.00");
                    if (lista[i].parcelas.Trim() != "")
                    {
                        xdoc.LoadXml(lista[i].parcelas);
                        s = s + " - " + xdoc.GetElementsByTagName("par").Count.ToString("0") + " parcelas";
                    }
                    s = s + ") ";
                }

                s = s.Trim();
                publico.vpagtos = s;
                this.Finish();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// A long press deletes the payment whose uid matches the tapped entry, doubling any single
        /// quote inside the SQL literal. It then restarts the screen so the list and totals are
        /// rebuilt from the database. A failed delete shows db.resultado and leaves the screen as
        /// it is.
        /// </summary>
        private void ApagarPagamento(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            string s = "";

            try
            {
                s = "DELETE FROM Pagamentos WHERE (uid = '" + lista[e.Position].uid.Trim().Replace("'", "''") + "');";
                if (!db.ExecutarCMD(s))
                {
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    return;
                }

                Intent i = new Intent(this, typeof(apagamentos));
                i.AddFlags(ActivityFlags.NoAnimation);

                this.Finish();
                this.StartActivity(i);
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Routes a new payment by wallet Sigla. Any wallet other than PRZ, CRP or CHQ is stored at
        /// once with no installments. PRZ with the "umaparcela" preference gets a single
        /// installment. CRP, CHQ, or PRZ without that preference, opens aparcelamento. An amount of
        /// zero stops here, and text that does not parse as a number ends in the catch.
        /// </summary>
        private void NovoPagto()
        {
            Carteiras c;
            long prazo = 0;
            string s = "";

            try
            {
                if (double.Parse(etvalor.Text) == 0)
                    return;

                c = db.LocalizarUmaCarteira(publico.pcarteira);
                if (c == null)
                {
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    return;
                }

                //Apenas ADM no prazo
                if (c.Sigla.Trim() != "PRZ" && c.Sigla.Trim() != "CRP" && c.Sigla.Trim() != "CHQ")
                {
                    GravarPagto("");
                    return;
                }

                DateTime d;
                // Single-installment path. With publico.pedirvencto set, the first call opens
                // apegadata and returns; the second call, after request 11, uses the picked date
                // if OK was pressed. If the picker was cancelled, publico.selok is false and
                // control falls through to the default due date below.
                if (c.Sigla.Trim() == "PRZ" && config.GetBoolean("umaparcela", false))
                {
                    if (publico.pedirvencto)
                    {
                        if (!pegoudata)
                        {
                            Intent i = new Intent(this, typeof(apegadata));
                            StartActivityForResult(i, 11);
                            return;
                        }
                        else
                        {
                            if(publico.selok)
                            {
                                d = publico.datasel;

                                s = "<parcelas>";
                                s = s + "<par><vencto>" + d.ToString("dd/MM/yyyy") + "</vencto>";
                                s = s + "<valor>" + double.Parse(etvalor.Text).ToString("0.00") + "</valor>";
                                s = s + "<obs></obs></par>";
                                s = s + "</parcelas>";

                                GravarPagto(s);
                                publico.selok = false;
                                return;
                            }
                        }
                    }

                    // The default due date is today plus the "diasparcela" preference, or 30 days
                    // when it is unset. A single <par> holds the whole typed amount.
                    prazo = config.GetLong("diasparcela", 30);
                    d = DateTime.Now.AddDays(prazo);

                    s = "<parcelas>";
                    s = s + "<par><vencto>" + d.ToString("dd/MM/yyyy") + "</vencto>";
                    s = s + "<valor>" + double.Parse(etvalor.Text).ToString("0.00") + "</valor>";
                    s = s + "<obs></obs></par>";
                    s = s + "</parcelas>";

                    GravarPagto(s);
                    return;
                }


                //Continuar...
                if (!db.ExecutarCMD("DELETE FROM Parcelas;"))
                {
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    return;
                }

                publico.nparcelas = 0;
                publico.vparcelar = double.Parse(etvalor.Text);

                // If cliatual or its pagtos is null, this read throws, and the client is treated
                // as having no term list.
                try
                {
                    publico.clipagtos = cliatual.pagtos.Trim();
                }
                catch (Exception ex)
                {
                    publico.clipagtos = "";
                }

                Intent s2 = new Intent(this, typeof(aparcelamento));
                StartActivityForResult(s2, 2);
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        //Verificar se existe prazo
        private bool VerificarPrazo(string pgs)
        {
            // Reports whether a slash-separated term list holds any non-zero day count. "30/60"
            // gives true. Null, blank, "0", "0/0" and any list with a non-numeric part give false,
            // the last through the catch. Empty parts, as in "30//60", are skipped.
            int i;
            string[] s;
            int c = 0;

            try
            {
                if (pgs == null)
                {
                    return false;
                }

                if (pgs.Trim() == "")
                {
                    return false;
                }

                s = pgs.Split('/');
                if (s.Length == 1 && int.Parse(s[0]) == 0)
                {
                    return false;
                }

                c = 0;
                for (i = 0; i < s.Length; i++)
                {
                    if (s[i].Trim() != "")
                        c = c + int.Parse(s[i]);
                }

                if (c == 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        //Gravar o pagamento
        private void GravarPagto(string parcelas)
        {
            // Stores one payment for publico.venda with the chosen wallet, the typed amount and
            // the given installment XML (empty for none). A fresh Guid gives it the uid that
            // ApagarPagamento later deletes by. On success the screen restarts to show the
            // payment; a zero amount stores nothing.
            Pagamentos pt = new Pagamentos();

            try
            {
                if (double.Parse(etvalor.Text) == 0)
                    return;

                pt.venda = publico.venda;
                pt.carteira = publico.pcarteira;
                pt.valor = double.Parse(etvalor.Text);
                pt.parcelas = parcelas.Trim();
                pt.uid = Guid.NewGuid().ToString().Trim();

                if (!db.IncluirPagto(pt))
                {
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    return;
                }

                Intent i = new Intent(this, typeof(apagamentos));
                i.AddFlags(ActivityFlags.NoAnimation);

                this.Finish();
                this.StartActivity(i);
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Sums the stored payments into vpago and sets the change, vtroco, to any excess over
        /// publico.vvalor. When the sale is still short, the amount box is prefilled with the
        /// remainder: a total of 100.00 with 60.00 paid shows 40.00. At or above the total, the box
        /// keeps its text.
        /// </summary>
        private void Recalcular()
        {
            int i = 0;

            try
            {
                vpago = 0;
                vtroco = 0;

                if (lista.Count > 0)
                {
                    for (i = 0; i < lista.Count; i++)
                    {
                        vpago = vpago + lista[i].valor;
                    }
                }

                if (vpago > publico.vvalor)
                {
                    vtroco = vpago - publico.vvalor;
                }

                tvpago.Text = vpago.ToString("0.00");
                tvtroco.Text = vtroco.ToString("0.00");

                if (vpago < publico.vvalor)
                {
                    etvalor.Text = (publico.vvalor - vpago).ToString("0.00");
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "Recalcular: " + ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, "Recalcular: " + ex.Message, ToastLength.Long).Show();
            }
        }

        //passar pagamento
        private void CarteiraClick(object sender, EventArgs e)
        {
            // Cleared before opening the wallet list, so a return without a pick leaves 0 and
            // NovoPagto is skipped. pegoudata is reset so a new PRZ payment asks for a due date
            // again.
            publico.pcarteira = 0;
            pegoudata = false;

            Intent i = new Intent(this, typeof(aselcarteira));
            StartActivityForResult(i, 1);
        }
    }
}
