/*
 * Lists products and their quantities so the user can tick them off one by one. In "S" mode,
 * OnCreate reads local stock and subtracts sold quantities. In "C" mode, the search button
 * fetches, through the remote API, the latest load for the typed date and this seller. Both paths
 * fill saldos. MontarLista then turns saldos into display rows in lista and binds them to the
 * ListView. A long press on a row flips its checked flag and redraws the list. Every failure is
 * shown in the title TextView instead of being thrown.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace DaltaTro
{
    [Activity(Label = "CONFERÊNCIA", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class aconferencia : Activity
    {
        TextView ttitulo;
        ListView llista;
        EditText edata;
        Button bbuscar;
        LinearLayout ll;
        Resources.DataHelper.MeuDB db = new Resources.DataHelper.MeuDB();
        /// <summary>
        /// Display rows bound to the ListView. MontarLista rebuilds it and ItemClicado changes it,
        /// so row positions match indices.
        /// </summary>
        List<listarqtdes> lista;
        /// <summary>
        /// Source quantities for the list. OnCreate fills it from the local DB, or LerCarga fills
        /// it from the API, before MontarLista is called.
        /// </summary>
        List<retcsaldo> saldos;
        /// <summary>
        /// Shared between the API task and LerRemoto. The lambda writes the API outcome here, and
        /// the caller combines it with the wait result.
        /// </summary>
        bool result;
        long carga;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.lconferencia);
            ll = FindViewById<LinearLayout>(Resource.Id.linearData);
            llista = FindViewById<ListView>(Resource.Id.lstLoja);
            ttitulo = FindViewById<TextView>(Resource.Id.tTitConf);
            edata = FindViewById<EditText>(Resource.Id.tData);
            bbuscar = FindViewById<Button>(Resource.Id.bbuscar);
            bbuscar.Click += (s, e) => { LerCarga(); };
            if (publico.tipoc == "S")
            {
                ll.Visibility = ViewStates.Invisible;
                ttitulo.Text = "CONFERIR SALDO ATUAL.";
                saldos = db.LerDT("SELECT p.Produto, p.Descricao, p.Disponivel AS saldo, u.Fator FROM Produtos p LEFT JOIN ualternativa u ON p.Produto = u.produto ORDER BY p.Descricao;");
                MontarLista();
            }
            if (publico.tipoc == "C") { ttitulo.Text = "CONFERIR CARREGAMENTO."; }
        }

        /// <summary>
        /// Builds one row per saldos entry. A quantity with a fractional unit factor is shown as
        /// "whole / parts"; otherwise it is shown with three decimals.
        /// </summary>
        private void MontarLista()
        {
            int x = 0;
            listarqtdes iq;
            double fat = 0;
            int ii = 0;
            double dd = 0;
            string sql = "";

            try
            {
                lista = new List<listarqtdes>();
                for (x = 0; x < saldos.Count; x++)
                {
                    if (publico.tipoc == "S") //Subtrai vendas e devoluções
                    {
                        // Total sold quantity of this product across all sales, with each line
                        // scaled by its own factor.
                        sql = "SELECT SUM(i.Qtde * i.fator) AS vendido FROM VendasItens i INNER JOIN Vendas v ON i.IdVenda = v.IdVenda WHERE ((i.Produto = " + saldos[x].produto.ToString() + "));";
                        dd = db.RetornarDouble(sql);
                        // A negative total is treated as zero, so returns never raise the stock
                        // shown.
                        if (dd < 0) { dd = 0; }
                        saldos[x].saldo = saldos[x].saldo - dd;
                    }
                    // The factor is used only when it is strictly between 0 and 1. Any other value
                    // shows the plain decimal quantity.
                    fat = 1;
                    if (!(System.DBNull.Value).Equals(saldos[x].fator))
                    {
                        if (saldos[x].fator < 1 && saldos[x].fator > 0)
                        {
                            fat = saldos[x].fator;
                        }
                    }
                    if (fat != 1)
                    {
                        // Splits the quantity into whole units and a remainder counted in factor
                        // parts. Example: saldo 5.5 with fator 0.25 gives ii=5, dd=0.5/0.25=2,
                        // shown as "5 / 2".
                        ii = (int)(saldos[x].saldo);
                        dd = saldos[x].saldo - ii;
                        dd = dd / fat;
                        dd = Math.Round(dd, 0);
                        sql = ii.ToString("0") + " / " + dd.ToString("0");
                    }
                    if (fat == 1)
                    {
                        sql = saldos[x].saldo.ToString("0.000");
                    }
                    iq = new listarqtdes();
                    iq.produto = saldos[x].produto.ToString("000") + " - " + saldos[x].descricao;
                    iq.qtde = sql;
                    iq.conferido = false;
                    lista.Add(iq);
                }
                llista.Adapter = new listarqtdesRowAdapter(this, lista);
                // Removing the handler before adding it keeps a single subscription when
                // MontarLista runs again after another search.
                llista.ItemLongClick -= ListaItemLongClick;
                llista.ItemLongClick += ListaItemLongClick;
            }
            catch (Exception err) { ttitulo.Text = err.Message; }
        }

        private void ListaItemLongClick(object s, AdapterView.ItemLongClickEventArgs e)
        {
            ItemClicado(e.Position);
        }

        /// <summary>
        /// Toggles the checked flag and rebuilds the whole adapter so the row redraws. A position
        /// outside the list is caught and its message shown.
        /// </summary>
        private void ItemClicado(int pos)
        {
            try
            {
                lista[pos].conferido = !lista[pos].conferido;
                llista.Adapter = new listarqtdesRowAdapter(this, lista);
            }
            catch (Exception err) { ttitulo.Text = err.Message; }
        }

        /// <summary>
        /// Sends a query through the API and returns the result as a DataTable. It returns null
        /// when the API is not ready, times out, reports an error or returns no table; the reason
        /// goes to the title.
        /// </summary>
        private DataTable LerRemoto(string query)
        {
            DataTable t = null;
            string qs = "";
            try
            {
                if (publico.apiready)
                {
                    // The SQL travels base64-encoded inside a JSON request of type LERDADOS.
                    qs = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(query) + "\" }";
                    // Runs the API call on the thread pool and waits up to publico.espera
                    // milliseconds. The result is true only if the call finished in time and
                    // itself returned true.
                    result = Task.Run(() => { return result = publico.AcessarApi(qs, this, 0).Result; }).Wait(publico.espera) && result;
                    if (!result) { ttitulo.Text = "Ler carregamento: Erro api..."; return null; }
                    if (publico.dados.erro.Trim() != "") { ttitulo.Text = "Ler carregamento: API: " + publico.dados.erro; return null; }
                    // The reply carries a base64 schema and base64 data, which are decoded and
                    // rebuilt into a table.
                    t = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    if (t == null) { ttitulo.Text = "Ler carregamento: " + publico.erro; return null; }
                    System.GC.Collect();
                    return t;
                }
                return null;
            }
            catch (Exception err) { ttitulo.Text = err.Message; return null; }
        }

        /// <summary>
        /// Two API reads are needed. The first finds the load id for the date and seller; the
        /// second reads that load's items into saldos.
        /// </summary>
        private void LerCarga()
        {
            DataTable dt = null;
            string sql = "";
            int x = 0;
            retcsaldo sld;
            double fator = 0;
            DateTime d;

            try
            {
                // An empty date does nothing. A date that cannot be parsed throws, and the message
                // lands in the title.
                if (edata.Text.Trim() == "") { return; }
                d = DateTime.Parse(edata.Text);
                // Takes the load of the most recently inserted item, the highest item Id, for that
                // date and seller.
                sql = "SELECT i.Carregamento FROM carregamento c INNER JOIN carregamento_itens i on c.Id = i.Carregamento WHERE ((i.Data = '" + d.ToString("yyyy-MM-dd") +
                    "') AND (c.Vendedor = " + publico.vendedor.ToString() + ")) ORDER BY i.Id DESC LIMIT 0,1;";
                dt = LerRemoto(sql);
                if (dt == null) { return; }
                if (dt.Rows.Count < 1)
                {
                    ttitulo.Text = "Não achou carregamento...";
                    dt.Dispose();
                    return;
                }
                carga = Int64.Parse(dt.Rows[0]["Carregamento"].ToString());
                sql = "SELECT i.Produto, p.DescricaoCurta, i.Qtde, u.Fator FROM carregamento_itens i INNER JOIN produtos p ON i.Produto = p.CodProduto LEFT JOIN prod_ualt u ON i.Produto = u.Produto WHERE ((i.Carregamento = " + carga.ToString() +
                ") AND (i.Data = '" + d.ToString("yyyy-MM-dd") + "')) ORDER BY p.DescricaoCurta;";
                dt = LerRemoto(sql);
                if (dt == null) { return; }
                if (dt.Rows.Count < 1) { dt.Dispose(); return; }
                saldos = new List<retcsaldo>();
                for (x = 0; x < dt.Rows.Count; x++)
                {
                    sld = new retcsaldo();
                    sld.produto = Int64.Parse(dt.Rows[x]["Produto"].ToString());
                    sld.descricao = dt.Rows[x]["DescricaoCurta"].ToString().Trim();
                    sld.saldo = Double.Parse(dt.Rows[x]["Qtde"].ToString());
                    // A null, 0 or 1 factor is stored as 1. Other values are kept for MontarLista
                    // to judge.
                    if ((System.DBNull.Value).Equals(dt.Rows[x]["Fator"]))
                    {
                        sld.fator = 1;
                    }
                    else
                    {
                        sld.fator = 1;
                        fator = Double.Parse(dt.Rows[x]["Fator"].ToString());
                        if ((fator != 1) && (fator != 0)) { sld.fator = fator; }
                    }
                    saldos.Add(sld);
                }
                dt.Dispose();
                MontarLista();
            }
            catch (Exception err) { ttitulo.Text = err.Message; }
        }
    }
}
