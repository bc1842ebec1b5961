/*
 * Runs one sales order from start to save. OnCreate builds a new Vendas or loads a stored one,
 * then MontarItens fills the item list and totals. Each button opens a child screen under its own
 * request code, and OnActivityResult reads the answer from shared preferences or publico fields: 1
 * sets the customer, 2 and 3 choose a product and size before PedirQtde asks for a quantity, 4
 * copies the payment terms, and 5 stores a signature and saves. Items go to the database as soon
 * as they are added, but the sale header is written only by Gravar.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Preferences;
using Android.Content.PM;
using DaltaTro.Resources.DataHelper;


namespace DaltaTro
{
    /// <summary>
    /// Sales order entry. Pref pedido 0 (set by the menu) starts a new sale numbered by PrxVenda;
    /// any other value reopens that sale. The child screens hand their choices back through
    /// preferences and publico fields, never through result codes.
    /// </summary>
    [Activity(Label = "Pedido de Venda", ScreenOrientation = ScreenOrientation.Portrait)]

    public class aVendas : Activity
    {
        /// <summary>
        /// Shared by every step; after a failed call, db.resultado holds the text shown in the
        /// toasts.
        /// </summary>
        MeuDB db = new MeuDB();
        ISharedPreferences config;
        ISharedPreferencesEditor editar;

        TextView tPedido;
        TextView tCliente;
        TextView tPagto;
        TextView tTotal;
        Button bCliente;
        Button bItem;
        Button bPagto;
        Button bGravar;
        Button bImprimir;
        Button bContrato;
        ListView lItens;

        /// <summary>
        /// The header being edited. It lives only in this field until Gravar writes it, while its
        /// items are stored at once under venda.IdVenda.
        /// </summary>
        Vendas venda;
        /// <summary>
        /// Chooses between IncluirVenda and AtualizarVendas in Gravar; true only for a sale started
        /// on this screen and not yet inserted.
        /// </summary>
        bool nova;
        /// <summary>
        /// produto, grade and compl carry the pick through request codes 2 and 3 to IncluirItem;
        /// grade and compl stay "" for a product without sizes.
        /// </summary>
        long produto;
        string grade = "";
        string compl = "";
        IList<VendasItens> itens;
        /// <summary>
        /// Formatted text for the adapter, in the same order as itens.
        /// </summary>
        IList<VendasItensRow> linhas;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.avendas);
            config = PreferenceManager.GetDefaultSharedPreferences(this);

            tPedido = FindViewById<TextView>(Resource.Id.tVenPedido);
            tCliente = FindViewById<TextView>(Resource.Id.tVenCliente);
            tPagto = FindViewById<TextView>(Resource.Id.tVenPagto);
            tTotal = FindViewById<TextView>(Resource.Id.tVenTotal);
            lItens = FindViewById<ListView>(Resource.Id.lVenItens);
            bCliente = FindViewById<Button>(Resource.Id.bVenCliente);
            bCliente.Click += ClienteClick;
            bItem = FindViewById<Button>(Resource.Id.bVenItem);
            bItem.Click += ItemClick;
            bPagto = FindViewById<Button>(Resource.Id.bVenPagto);
            bPagto.Click += PagtoClick;
            bGravar = FindViewById<Button>(Resource.Id.bVenGravar);
            bGravar.Click += GravarClick;
            bImprimir = FindViewById<Button>(Resource.Id.bVenImprimir);
            bImprimir.Click += (s, e) => {
                publico.ImprimirPedido(this, venda.IdVenda, publico.filial, publico.vendedor);
            };
            bContrato = FindViewById<Button>(Resource.Id.bVenContrato);
            bContrato.Click += ContratoClick;

            try
            {
                long pedido = config.GetLong("pedido", 0);
                if (pedido == 0)
                {
                    nova = true;
                    venda = new Vendas();
                    // Only the number is taken here; the row itself is inserted later, by Gravar.
                    venda.IdVenda = db.PrxVenda();
                    venda.FormaPagto = "";
                    venda.Obs = "";
                    venda.uid = "";
                }
                else
                {
                    nova = false;
                    venda = db.LocalizarUmaVenda(pedido);
                    // The screen stays open and lists nothing; db.resultado gives the reason.
                    if (venda == null)
                    {
                        Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                        Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                        return;
                    }
                    // The price tier of items added to a reopened sale is its customer's.
                    Clientes cli = db.LocalizarUmCliente(venda.Cliente);
                    if (cli != null)
                    {
                        tCliente.Text = cli.Nome.Trim();
                        // A reopened sale does not pass through aClientes, so its customer's tier
                        // is restored here for PrecoDoCliente.
                        publico.tipoprecoc = cli.Preco.Trim();
                    }
                    tPagto.Text = venda.FormaPagto;
                }
                // For example, IdVenda 123 shows as "Pedido: 000123".
                tPedido.Text = "Pedido: " + venda.IdVenda.ToString("000000");
                // Also recomputes VlrMerc and VlrTotal, so a reopened sale's totals come from its
                // stored items.
                MontarItens();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        private void ClienteClick(object sender, EventArgs e)
        {
            // aClientes writes the code only on a tap, so 0 on return means no customer was picked.
            editar = config.Edit();
            editar.PutLong("cliente", 0);
            editar.Apply();
            Intent i = new Intent(this, typeof(aClientes));
            StartActivityForResult(i, 1);
        }

        private void ItemClick(object sender, EventArgs e)
        {
            // "V" makes the product list a picker that writes pref produto.
            publico.modoconsulta = "V";
            // The catalogue option opens the group screen instead of the plain list; both answer
            // under request code 2 through pref produto.
            if (config.GetBoolean("catalogo", false))
            {
                Intent sec = new Intent(this, typeof(ASelGrupo));
                StartActivityForResult(sec, 2);
            }
            else
            {
                Intent sec = new Intent(this, typeof(aSelProdutos));
                StartActivityForResult(sec, 2);
            }
        }

        private void PagtoClick(object sender, EventArgs e)
        {
            // Hands the sale number, total and customer to apagamentos through publico; the chosen
            // terms come back in publico.vpagtos under code 4.
            publico.venda = venda.IdVenda;
            publico.vvalor = venda.VlrTotal;
            publico.cliselecionado = venda.Cliente;
            Intent i = new Intent(this, typeof(apagamentos));
            StartActivityForResult(i, 4);
        }

        private void GravarClick(object sender, EventArgs e)
        {
            // With signatures on, a sale not yet signed asks for one first; saving goes on when
            // aassinatura returns.
            if (config.GetBoolean("assinaturas", false) && db.LerAssinatura(venda.IdVenda) == null)
            {
                // Under request code 5, OnActivityResult stores the signature if one was drawn and
                // then saves.
                Intent i = new Intent(this, typeof(aassinatura));
                StartActivityForResult(i, 5);
                return;
            }
            Gravar();
        }

        private void ContratoClick(object sender, EventArgs e)
        {
            // Contrato reports failures only in publico.erro.
            publico.erro = "";
            publico.Contrato(venda.IdVenda, publico.filial);
            if (publico.erro != "")
            {
                Toast.MakeText(this, publico.erro, ToastLength.Long).Show();
                Toast.MakeText(this, publico.erro, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Result codes are ignored (apagamentos and aparcelamento restart themselves); each
        /// branch reads what the child left in preferences or publico.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                if (requestCode == 1)
                {
                    // nomecli is read alongside; the new customer exists only in venda until
                    // Gravar runs.
                    long cliente = config.GetLong("cliente", 0);
                    if (cliente == 0)
                        return;
                    venda.Cliente = cliente;
                    tCliente.Text = config.GetString("nomecli", "");
                    return;
                }

                if (requestCode == 2)
                {
                    // aSelProdutos writes 0 when it opens, so leaving it without a tap reaches
                    // this return.
                    produto = config.GetLong("produto", 0);
                    if (produto == 0)
                        return;
                    // Cleared so that a size picked for an earlier item is not carried over to
                    // this one.
                    grade = "";
                    compl = "";
                    // A product with size rows goes through ASelGrade (code 3) first; with none,
                    // the quantity is asked for at once.
                    List<Grade> lg = db.ListaGrade(produto);
                    if (lg != null && lg.Count > 0)
                    {
                        Intent i = new Intent(this, typeof(ASelGrade));
                        StartActivityForResult(i, 3);
                        return;
                    }
                    PedirQtde();
                    return;
                }

                if (requestCode == 3)
                {
                    // ASelGrade leaves "" when backed out: no size, no item.
                    grade = config.GetString("gsigla", "");
                    compl = config.GetString("gdesc", "");
                    if (grade == "")
                        return;
                    PedirQtde();
                    return;
                }

                if (requestCode == 4)
                {
                    // Taken whatever result code came back, since the child reports only through
                    // publico.vpagtos.
                    venda.FormaPagto = publico.vpagtos;
                    tPagto.Text = venda.FormaPagto;
                    return;
                }

                if (requestCode == 5)
                {
                    // An empty string means nothing was drawn. The sale is saved either way, and a
                    // failed signature insert only shows a message before saving.
                    if (publico.b64assinado != "")
                    {
                        vendaassinada ass = new vendaassinada();
                        ass.IdVenda = venda.IdVenda;
                        ass.Assinatura = publico.b64assinado;
                        if (!db.IncluirAssinatura(ass))
                        {
                            Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                            Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                        }
                    }
                    Gravar();
                    return;
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// GravarQtdeCarregada only shows the quantity dialog and answers later in
        /// publico.qtdelida, from its OK button; a second handler on that button, run after the
        /// one publico set, takes the quantity. Cancel leaves no item.
        /// </summary>
        private void PedirQtde()
        {
            // Read again for the description and both prices that IncluirItem needs.
            Produtos prod = db.LocalizarUmProduto(produto);
            if (prod == null)
            {
                Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                return;
            }
            // publico builds its dialog on this activity.
            publico.contextoatual = this;
            publico.GravarQtdeCarregada(produto, prod.Descricao.Trim());
            Button ok = publico.dmessage.FindViewById<Button>(Resource.Id.btninsatu);
            ok.Click += (s, e) => {
                // qtdelida is read only when OK is pressed, after publico's own handler has filled
                // it.
                IncluirItem(prod, publico.qtdelida);
            };
        }

        private void IncluirItem(Produtos prod, double qtde)
        {
            try
            {
                VendasItens it = new VendasItens();
                // A fresh item id for each item added.
                it.IdItem = db.PrxItem();
                it.IdVenda = venda.IdVenda;
                it.Produto = prod.Produto;
                it.Descricao = prod.Descricao.Trim();
                it.Qtde = qtde;
                // The price tier is the customer's, fixed when the item is added; a later change
                // of customer does not reprice earlier items.
                it.Unitario = PrecoDoCliente(prod);
                // For example, qtde 2 at 10.50 gives 21.00. Only the line total is rounded to
                // cents; qtde and price are kept as given.
                it.Total = Math.Round(qtde * it.Unitario, 2);
                it.Grade = grade;
                it.Compl = compl;
                it.unidade = prod.Unidade;
                it.fator = 1;
                it.uid = "";
                // The item is written now, before the header is saved, keyed by venda.IdVenda.
                if (!db.IncluirItem(it))
                {
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    return;
                }
                // Rebuilds the list and the totals so that the new line and sum appear.
                MontarItens();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// The customer's tier (publico.tipoprecoc, set by aClientes): "A" (atacado) takes Preco2,
        /// any other ("V", varejo) Preco1.
        /// </summary>
        private double PrecoDoCliente(Produtos prod)
        {
            if (publico.tipoprecoc == "A")
                return prod.Preco2;
            return prod.Preco1;
        }

        /// <summary>
        /// Lists the sale's items and takes the merchandise and sale totals from TotalItens.
        /// </summary>
        private void MontarItens()
        {
            itens = db.ListarItens(venda.IdVenda);
            // When this is null, the list and the total keep their previous values.
            if (itens == null)
            {
                Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                return;
            }
            linhas = new List<VendasItensRow>();
            for (int i = 0; i < itens.Count; i++)
            {
                VendasItensRow row = new VendasItensRow();
                // Numbered by position from 1, for example "001", not by IdItem.
                row.id = (i + 1).ToString("000");
                // For example, product 42 "Cimento" with an empty compl gives "000042 Cimento";
                // the outer Trim drops the trailing space.
                row.produto = (itens[i].Produto.ToString("000000") + " " + itens[i].Descricao.Trim() + " " + itens[i].Compl.Trim()).Trim();
                // "0.###" shows 3 as "3" and 2.5 as "2.5", with at most three decimals.
                row.qtde = itens[i].Qtde.ToString("0.###");
                row.unit = itens[i].Unitario.ToString("0.00");
                row.total = itens[i].Total.ToString("0.00");
                linhas.Add(row);
            }
            lItens.Adapter = new VendasItensRowAdapter(this, linhas);
            venda.VlrMerc = db.TotalItens(venda.IdVenda);
            // Nothing is added to the merchandise total here, so the sale total equals the sum of
            // its items.
            venda.VlrTotal = venda.VlrMerc;
            // "N2" adds the group separators and the two decimals of the current culture.
            tTotal.Text = "Total R$ " + venda.VlrTotal.ToString("N2");
        }

        /// <summary>
        /// Automatic sending (setting automatico): the customers first, since orders of a customer
        /// still new are skipped, then the sales as orders or quotes, as aComunic's settings ask.
        /// operacoes has only the API path, so it runs only when the server answered at start;
        /// otherwise the sale waits for Comunicação.
        /// </summary>
        private async void EnviarAutomatico()
        {
            // The awaits run in order, so customers are sent before any order that refers to them.
            await operacoes.ExportarClientes(this, publico.rota, config.GetBoolean("sovendedor", false));
            if (config.GetBoolean("exppedidos", false))
                await operacoes.ExportarPedidos(this, config.GetBoolean("naofinanceiro", false));
            else
                await operacoes.ExportarVendas(this);
            // Shown after every step has run, with whatever text operacoes left.
            Toast.MakeText(this, operacoes.erro, ToastLength.Long).Show();
        }

        /// <summary>
        /// IncluirVenda for a new sale (then it counts as saved, so saving again updates it),
        /// AtualizarVendas for one already stored.
        /// </summary>
        private void Gravar()
        {
            try
            {
                if (nova)
                {
                    if (!db.IncluirVenda(venda))
                    {
                        Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                        Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                        return;
                    }
                    // From now on, saving again updates this row instead of inserting a second
                    // one.
                    nova = false;
                }
                else
                {
                    if (!db.AtualizarVendas(venda))
                    {
                        Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                        Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                        return;
                    }
                }
                Toast.MakeText(this, "Venda gravada...", ToastLength.Long).Show();
                // Needs both the automatic-send setting and an API that answered at start;
                // otherwise the sale only stays stored on the device.
                if (publico.envioauto && publico.apiready)
                    EnviarAutomatico();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }
    }
}
