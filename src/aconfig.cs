/*
 * Settings screen that loads stored preferences into its fields when it opens. Saving writes them
 * back and copies them into the static publico and serv state that other screens read, then closes
 * the screen. A popup menu flips two stored flags, clears the error log, or opens other screens.
 * The Bluetooth button gathers the paired devices into publico.Dispositivos before opening the
 * device picker. The picker's choice comes back through publico.DispSelecionado and is stored on
 * the next save. A long press on the clean button wipes and recreates the local database, but only
 * after every sale has been sent.
 */
using System;
using System.Data;
using Android.Content;
using Android.OS;
using Android.App;
using Android.Widget;
using Android.Bluetooth;
using System.Collections;
using System.Collections.Generic;
using Android.Text;

namespace DaltaTro
{
    [Activity(Label = "Configurar Aplicação", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class aConfig : Activity
    {
        /// <summary>
        /// Default shared preferences, set in OnCreate before the menu handlers or the field
        /// loading use it.
        /// </summary>
        ISharedPreferences config;
        /// <summary>
        /// Editor reused by each write. Changes take effect only when Apply is called.
        /// </summary>
        ISharedPreferencesEditor editar;

        EditText tServ;
        EditText tServRemoto;
        EditText tUser;
        EditText tSenha;
        EditText tDB;
        EditText tVend;
        EditText tRota;
        EditText tFilial;
        EditText tPorta;
        EditText tGrupo;
        EditText tespera;
        EditText tdiasparcela;
        CheckBox tCatal;
        CheckBox tPreco;
        CheckBox t80mm;
        CheckBox tProdZero;
        CheckBox tSoVend;
        CheckBox tExpPedidos;
        CheckBox tAssinaturas;
        CheckBox tLegal;
        CheckBox tNaoFinanceiro;
        CheckBox tAutomatico;
        CheckBox tUmaParcela;
        CheckBox tPedirVencto;

        TextView tErro;
        Button bGravar;
        Button bClean;
        Button bBlueT;
        TextView topcoes;
        Resources.DataHelper.MeuDB db = new Resources.DataHelper.MeuDB();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.lconfig);

            tServ = FindViewById<EditText>(Resource.Id.EdServ);
            tServRemoto = FindViewById<EditText>(Resource.Id.EdServRemoto);
            tUser = FindViewById<EditText>(Resource.Id.EdUser);
            tSenha = FindViewById<EditText>(Resource.Id.EdSenha);
            tDB = FindViewById<EditText>(Resource.Id.EdDB);
            tVend = FindViewById<EditText>(Resource.Id.EdPonto);
            tRota = FindViewById<EditText>(Resource.Id.EdRota);
            tFilial = FindViewById<EditText>(Resource.Id.EdFilial);
            tespera = FindViewById<EditText>(Resource.Id.EdEspera);
            tErro = FindViewById<TextView>(Resource.Id.tErro);
            bGravar = FindViewById<Button>(Resource.Id.bGravar);
            bClean = FindViewById<Button>(Resource.Id.bCleanDB);
            tPorta = FindViewById<EditText>(Resource.Id.tporta);
            tCatal = FindViewById<CheckBox>(Resource.Id.ckCatalogo);
            tPreco = FindViewById<CheckBox>(Resource.Id.ckPatacado);
            t80mm = FindViewById<CheckBox>(Resource.Id.ck80mm);
            bBlueT = FindViewById<Button>(Resource.Id.bBlueSel);
            tProdZero = FindViewById<CheckBox>(Resource.Id.ckProdZero);
            tSoVend = FindViewById<CheckBox>(Resource.Id.ckSoVendedor);
            tExpPedidos = FindViewById<CheckBox>(Resource.Id.ckExpPedidos);
            tGrupo = FindViewById<EditText>(Resource.Id.EdGrupo);
            tAssinaturas = FindViewById<CheckBox>(Resource.Id.ckAssinaturas);
            tLegal = FindViewById<CheckBox>(Resource.Id.ckLegal);
            tNaoFinanceiro = FindViewById<CheckBox>(Resource.Id.ckNaoFinanceiro);
            tAutomatico = FindViewById<CheckBox>(Resource.Id.ckAutomatico);
            tUmaParcela = FindViewById<CheckBox>(Resource.Id.ckUmaParcela);
            tdiasparcela = FindViewById<EditText>(Resource.Id.EdDiasParcelas);
            tPedirVencto = FindViewById<CheckBox>(Resource.Id.ckPedVencto);
            bGravar.Click += GravarClick;
            bClean.LongClick += CleanClick;
            bBlueT.Click += ConectarBlueTooth;
            // Must be assigned before the try block below and before any menu item runs, since
            // both read it.
            config = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
            topcoes = FindViewById<TextView>(Resource.Id.tOpcoes);
            topcoes.Click += (s, e) =>
            {
                Android.Widget.PopupMenu mnu = new Android.Widget.PopupMenu(this, topcoes);
                mnu.Inflate(Resource.Menu.popmenuconfig);
                mnu.MenuItemClick += (s1, arg1) =>
                {
                    if (arg1.Item.ItemId == Resource.Id.oExecSql) { var in1 = new Intent(this, typeof(asql)); this.StartActivity(in1); }
                    // This menu item only deletes every row of elog.
                    if (arg1.Item.ItemId == Resource.Id.oVerErro) { string sql = "DELETE FROM elog;"; db.ExecutarCMD(sql); }
                    if (arg1.Item.ItemId == Resource.Id.oLibCusto)
                    {
                        // Stored default is false. publico.liberacusto is updated together with
                        // the preference, so the change applies without a restart.
                        bool lc = config.GetBoolean("ligacusto", false);
                        lc = !lc;
                        publico.liberacusto = lc;
                        editar = config.Edit();
                        editar.PutBoolean("ligacusto", lc);
                        editar.Apply();
                    }
                    if (arg1.Item.ItemId == Resource.Id.oLibPreco)
                    {
                        // Unlike the cost flag, this one defaults to true when nothing is stored
                        // yet.
                        bool lp = config.GetBoolean("liberapreco", true);
                        lp = !lp;
                        editar = config.Edit();
                        editar.PutBoolean("liberapreco", lp);
                        editar.Apply();
                        publico.liberapreco = lp;
                    }
                    // Closes the screen without saving edited fields.
                    if (arg1.Item.ItemId == Resource.Id.oFechar) { Finish(); }
                    if (arg1.Item.ItemId == Resource.Id.oFotos) { var inf = new Intent(this, typeof(capturafoto)); this.StartActivity(inf); }
                };
                mnu.Show();
            };

            try
            {
                tServ.Text = config.GetString("servidor", "");
                tServRemoto.Text = config.GetString("servremoto", "");
                tUser.Text = config.GetString("user", "root");
                tSenha.Text = config.GetString("senha", "SENHA_PADRAO");
                tDB.Text = config.GetString("esquema", "sellerdb");
                tVend.Text = config.GetLong("vendedor", 0).ToString();
                tRota.Text = config.GetLong("rota", 0).ToString();
                tFilial.Text = config.GetLong("filial", 0).ToString();
                tPorta.Text = config.GetLong("porta", 3306).ToString();
                tCatal.Checked = config.GetBoolean("catalogo", false);
                tPreco.Checked = config.GetBoolean("preco", false);
                t80mm.Checked = config.GetBoolean("80mm", false);
                tProdZero.Checked = config.GetBoolean("prodzero", true);
                tSoVend.Checked = config.GetBoolean("sovendedor", false);
                tGrupo.Text = config.GetLong("grupo", 0).ToString();
                tExpPedidos.Checked = config.GetBoolean("exppedidos", false);
                tAssinaturas.Checked = config.GetBoolean("assinaturas", false);
                tLegal.Checked = config.GetBoolean("legal", false);
                tNaoFinanceiro.Checked = config.GetBoolean("naofinanceiro", false);
                // Stored in seconds and padded to two digits, e.g. 5 shows as "05".
                tespera.Text = config.GetInt("espera", 30).ToString("00");
                tAutomatico.Checked = config.GetBoolean("automatico", false);
                tUmaParcela.Checked = config.GetBoolean("umaparcela", false);
                tdiasparcela.Text = config.GetLong("diasparcela", 30).ToString("0");
                tPedirVencto.Checked = config.GetBoolean("pedirvencto", false);
                // Loaded here so that a save writes back the current printer even when the picker
                // was not opened.
                publico.DispSelecionado = config.GetString("impressora", "");
            }
            catch (Exception err)
            {
                tErro.Text = "Erro (Main): " + err.Message;
            }
        }

        /// <summary>
        /// Fails early with a message when there is no adapter or it is off.
        /// </summary>
        private void ConectarBlueTooth(object sender, EventArgs e)
        {
            Conectados lc;

            try
            {
                BluetoothAdapter bt = BluetoothAdapter.DefaultAdapter;
                if (bt == null) { tErro.Text = "Não localizou adaptador BlueTooth..."; return; }
                if (!bt.IsEnabled) { tErro.Text = "Adaptador BlueTooth não habilitado..."; return; }
                publico.Dispositivos = new List<Conectados>();
                // Only already paired devices are listed; no discovery is started.
                foreach (BluetoothDevice item in bt.BondedDevices)
                {
                    lc = new Conectados();
                    lc.Nome = item.Name;
                    lc.Endereco = item.Address;
                    publico.Dispositivos.Add(lc);
                }
                // Copied now so the picker sees the checkbox state even before it is saved.
                publico.t80mm = t80mm.Checked;
                var intent = new Intent(this, typeof(ASelDispositivo));
                this.StartActivity(intent);
            }
            catch (Exception err) { tErro.Text = "BlueTooth: " + err.Message; }
        }

        /// <summary>
        /// Writes every field to preferences, then mirrors them into publico and serv, then closes.
        /// A parse failure throws before Apply, so nothing is stored and the screen stays open with
        /// the message.
        /// </summary>
        private void GravarClick(object sender, EventArgs e)
        {
            try
            {
                // An empty wait becomes 30, so the Int32.Parse calls for espera do not throw.
                if (tespera.Text == "") { tespera.Text = "30"; }
                editar = config.Edit();
                editar.PutString("servidor", tServ.Text.Trim());
                editar.PutString("servremoto", tServRemoto.Text.Trim());
                editar.PutString("user", tUser.Text.Trim());
                editar.PutString("senha", tSenha.Text.Trim());
                editar.PutString("esquema", tDB.Text.Trim());
                // Stored as long but parsed as int, so values must fit in Int32. Empty or
                // non-numeric text throws.
                editar.PutLong("vendedor", Convert.ToInt32(tVend.Text));
                editar.PutLong("rota", Convert.ToInt32(tRota.Text));
                editar.PutLong("filial", Convert.ToInt32(tFilial.Text));
                editar.PutLong("porta", Convert.ToInt32(tPorta.Text));
                editar.PutBoolean("catalogo", tCatal.Checked);
                editar.PutBoolean("preco", tPreco.Checked);
                editar.PutBoolean("80mm", t80mm.Checked);
                editar.PutString("impressora", publico.DispSelecionado.Trim());
                editar.PutBoolean("prodzero", tProdZero.Checked);
                editar.PutBoolean("sovendedor", tSoVend.Checked);
                editar.PutLong("grupo", Int64.Parse(tGrupo.Text));
                editar.PutBoolean("exppedidos", tExpPedidos.Checked);
                // Written as false on every save, whatever its earlier value.
                editar.PutBoolean("acesso", false);
                editar.PutBoolean("assinaturas", tAssinaturas.Checked);
                editar.PutBoolean("legal", tLegal.Checked);
                editar.PutBoolean("naofinanceiro", tNaoFinanceiro.Checked);
                editar.PutInt("espera", Int32.Parse(tespera.Text));
                editar.PutBoolean("automatico", tAutomatico.Checked);
                editar.PutBoolean("umaparcela", tUmaParcela.Checked);
                editar.PutLong("diasparcela", Int64.Parse(tdiasparcela.Text));
                editar.PutBoolean("pedirvencto", tPedirVencto.Checked);
                editar.Apply();
                // Builds one key=value line per stored preference into the error label just before
                // Finish.
                IDictionary<string, object> n = config.All;
                string s = "";
                foreach (KeyValuePair<string, object> kp in n)
                {
                    s += kp.Key + "=" + kp.Value.ToString() + "\n";
                }
                tErro.Text = s;
                publico.t80mm = t80mm.Checked;
                publico.patac = tPreco.Checked;
                publico.vendedor = Int64.Parse(tVend.Text);
                serv.vendedor = Int32.Parse(tVend.Text);
                serv.servidor = tServ.Text.Trim();
                // Always reset to false on save.
                publico.remoto = false;
                publico.envioauto = tAutomatico.Checked;
                publico.rota = Int64.Parse(tRota.Text);
                publico.filial = Int64.Parse(tFilial.Text);
                publico.nomebd = tDB.Text.Trim();
                publico.usaratacado = tPreco.Checked;
                publico.espera = Int32.Parse(tespera.Text);
                // Converts seconds to the milliseconds that LerRemoto passes to Task.Wait, e.g. 30
                // becomes 30000.
                publico.espera = publico.espera * 1000;
                publico.pedirvencto = tPedirVencto.Checked;
                Finish();
            }
            catch (Exception err) { tErro.Text = "Gravar: " + err.Message; }
        }

        /// <summary>
        /// Refuses to clear while any sale has Troca = 0, which the message treats as not yet sent
        /// to the server. Otherwise it asks for confirmation first.
        /// </summary>
        private void CleanClick(object sender, EventArgs e)
        {
            DaltaTro.Resources.DataHelper.MeuDB m = new Resources.DataHelper.MeuDB();
            // A failed connection shows the helper's resultado and stops.
            if (!m.IniciarCON()) { tErro.Text = m.resultado; return; }
            int dd = m.con.ExecuteScalar<int>("SELECT COUNT(IdVenda) FROM Vendas WHERE (Troca = 0);");
            if (dd > 0) { tErro.Text = "Ainda há vendas não transmitidas para o servidor..."; return; }
            var alert = new AlertDialog.Builder(this)
             .SetTitle("Confirmar Limpeza Banco Dados")
             .SetMessage("ATENÇÃO: Esta operação apagará todos os dados atuais. Tenha certeza de haver transferido todos os dados antes de prosseguir!")
                .SetNegativeButton("Cancelar", (senderAlert, args) => { 
                    // Cancel only closes the dialog; nothing is changed.
                    return; 
                })
                .SetPositiveButton("Limpar BD", (senderAlert, args) =>             
                {
                    DaltaTro.Resources.DataHelper.MeuDB mdb = new Resources.DataHelper.MeuDB();
                    // Delete then recreate. If deletion fails, creation is not tried and the
                    // helper's message is shown.
                    if (!mdb.ApagarDB()) { tErro.Text = mdb.resultado; return; }
                    if (!mdb.CriarDB()) { tErro.Text = mdb.resultado; return; }
                    tErro.Text = "Banco de Dados limpo...";
                })
               .Create();
            // The clearing work runs only from the positive button's handler after this dialog is
            // shown.
            alert.Show();
        }
    }
}
