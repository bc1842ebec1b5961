/*
 * Android activity that copies data between local tables reached through db and a MySQL server.
 * The server is reached either directly through MySql.Data with stored credentials, or through
 * publico.AcessarApi when publico.apiready is true. Import handlers read server rows into the
 * shared DataTable tab, empty the matching local table and insert the rows one by one. Export
 * handlers list local records flagged as new or pending, build SQL text, send it, then mark or
 * re-key the local rows so a second run does not send them again. OnCreate must run first: it
 * loads the preferences every handler reads and decides publico.apiready by probing the API. The
 * fields tab, con, dad, cmd, qry and result are shared, and whichever handler runs overwrites
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using System.Xml;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using MySql.Data.MySqlClient;

namespace DaltaTro
{
/// <summary>
/// Locked to portrait; all work starts from the buttons wired in OnCreate, and each handler reports
/// progress and errors in tErro.
/// </summary>
[Activity(Label = "Comunicação com Servidor", ScreenOrientation = ScreenOrientation.Portrait )]
public class aComunic : Activity
{
    Button bImpCli, bImpPro, bImpEmp, bAltServ, bExpCli, bExpVen, bImpCta,bExpRec, bImpImg;
    Button bBackup, bEmpenho;
    /// <summary>
    /// tErro carries every progress and error message; tErroCompl receives the failing SQL text in
    /// the client-export error paths; tvoltar closes the activity.
    /// </summary>
    TextView tErro, tErroCompl, tvoltar;
    /// <summary>
    /// config is the default shared-preferences store read by every handler; editar is only used by
    /// AltServClick to save the "acesso" flag.
    /// </summary>
    ISharedPreferences config;
    ISharedPreferencesEditor editar;
    /// <summary>
    /// Shared working objects: each import or export fills tab (directly through dad or from
    /// publico.MontarTabela) and disposes it after use. con is replaced with a new MySqlConnection
    /// whenever the direct path needs one. Handlers therefore share one table slot and one
    /// connection slot.
    /// </summary>
    DataTable tab;
    MySqlConnection con;
    MySqlDataAdapter dad;
    MySqlCommand cmd;
    /// <summary>
    /// servidor, user, senha, esquema and porta feed the connection string cs used only when
    /// publico.apiready is false. qry always holds the last SQL text built, which several error
    /// messages show.
    /// </summary>
    string servidor, user, senha, esquema, qry = "";
    long porta;
    string cs;
    /// <summary>
    /// filial and vendedor come from preferences in OnCreate, and rota is re-read by each handler.
    /// vendedor also fixes the numbering band used by the sale exports, and filial 0 means no
    /// branch filter in the product queries.
    /// </summary>
    long rota, filial, vendedor;
    /// <summary>
    /// sovend limits client and receivable imports to the vendedor's clientesporvendedor links and
    /// makes ExportarClientes add that link for new clients. When exppedidos is true,
    /// ExportarVendas hands over to ExportarPedidos.
    /// </summary>
    Boolean sovend = false, exppedidos = false;
    /// <summary>
    /// When grupo is nonzero, product, alternative-unit, barcode and image imports are limited to
    /// that CodGrupo.
    /// </summary>
    long grupo;
    DaltaTro.Resources.DataHelper.MeuDB db = new DaltaTro.Resources.DataHelper.MeuDB();
    string retorno = "";
    /// <summary>
    /// When prodzero is true, products with zero stock are imported. When false, every product
    /// query adds a stock &gt; 0 condition.
    /// </summary>
    Boolean prodzero = true;
    ProgressBar pb;
    /// <summary>
    /// When naofinan is true, ExportarPedidos writes no receivable, cash or stock rows for a sale
    /// and sends NoParcelas as 999 instead of 1.
    /// </summary>
    Boolean naofinan;
    /// <summary>
    /// result receives the outcome of each AcessarApi call and is then combined with whether the
    /// wait finished in time.
    /// </summary>
    Boolean result;
    AlertDialog.Builder alerta;
    /// <summary>
    /// alerta and dialogo belong to the empenho confirmation and are disposed by either of its
    /// buttons.
    /// </summary>
    Android.App.Dialog dialogo;
    /// <summary>
    /// Binds views and handlers, then loads preferences into fields and publico before probing the
    /// server. Everything sits in one try, so a failure at any step leaves the later fields at
    /// their initial values; the failure is toasted and logged through publico.gravarelog.
    /// </summary>
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        try
        {
            SetContentView(Resource.Layout.comunic);
            tErro = FindViewById<TextView>(Resource.Id.txtErro); tErro.SetSingleLine(false);
            tErroCompl = FindViewById<TextView>(Resource.Id.txtErroCompl);           

            tvoltar = FindViewById<TextView>( Resource.Id.textactivityvoltar );
            // The back label just finishes the activity; nothing is saved here.
            tvoltar.Click += delegate
            {
                Finish();
            };
            bAltServ = FindViewById<Button>(Resource.Id.btnAltServ);



            // The label shows which server publico.remoto currently selects; AltServClick flips
            // both the flag and the label.
            if (publico.remoto) { bAltServ.Text = "Servidor Remoto"; } else { bAltServ.Text = "Servidor Local"; }           
            bAltServ.Click += AltServClick;

            bImpCli = FindViewById<Button>(Resource.Id.btnImpCli);
            // Each async lambda awaits its handler. The handlers catch their own exceptions and
            // report through tErro or toasts, so nothing escapes into the click event.
            bImpCli.Click += async (s, e) =>
            {                
                await ImpCliClick(s, e);                
            };
            bImpPro = FindViewById<Button>(Resource.Id.btnImpPrd);
            bImpPro.Click += async (s, e) =>
            {
                await ImpProdClick(s, e);
            };
            bImpEmp = FindViewById<Button>(Resource.Id.btnImpEmp);
            bImpEmp.Click += async (s, e) =>
            {
                await ImpEmpClick(s, e);
            };
            bExpCli = FindViewById<Button>(Resource.Id.btnExpCli);
            bExpCli.Click += async (s, e) =>
            {
                await ExportarClientes();
            };
            bExpVen = FindViewById<Button>(Resource.Id.btnExpVen);
            bExpVen.Click += async (s, e) =>
            {
                await ExportarVendas();
            };
            bImpCta = FindViewById<Button>(Resource.Id.btnImpCta);
            bImpCta.Click += async (s, e) =>
            {
                await ImpContasClick(s, e);
            };
            bExpRec = FindViewById<Button>(Resource.Id.btnExpRec);
            bExpRec.Click += async (s, e) =>
            {
                await ExportarRecebimentos(s, e);
            };
            bImpImg = FindViewById<Button>(Resource.Id.btnImpImg);
            bImpImg.Click += async (s, e) =>
            {
                await ImpImgProdClick(s, e);
            };

            bBackup = FindViewById<Button>(Resource.Id.btnBACKUP);
            bBackup.Click  += async (s, e) =>
            {
                // BackupBB runs on the thread pool and its Result is taken there. The awaited task
                // hands the text back through retorno, which is only shown once the backup has
                // finished.
                await Task.Run(() => { return retorno = db.BackupBB( this).Result; });
                tErro.Text = retorno;                
            };

            bEmpenho = FindViewById<Button>(Resource.Id.btnEMPENHAR);
            // Asks for confirmation before EnviarEmpenhos, because that method deletes each local
            // sale once its empenho is accepted by the server.
            bEmpenho.Click += (s, e) =>
            {
                try
                {
                    alerta = new AlertDialog.Builder(this);
                    alerta.SetTitle("AVISO!!");
                    alerta.SetMessage("Este processo vai enviar todos os pedidos feitos como empenhos" + System.Environment.NewLine + 
                        "e apagar os pedidos do dispositivo! Continuar?");
                    alerta.SetPositiveButton("  O K  ", (senderAlert, args) =>
                    {
                        dialogo.Dispose();
                        alerta.Dispose();//dispose alerta
                        // EnviarEmpenhos is started on the thread pool without being awaited, so
                        // the "Envio Terminado" text appears at once. The actual outcome is
                        // written later by EnviarEmpenhos through Mostrar, which posts to the UI
                        // thread.
                        Task.Run( () => { return EnviarEmpenhos(); });
                        tErro.Text = "+++ Envio Terminado +++";
                        GC.Collect();
                    });
                    alerta.SetNegativeButton(" CANCELAR ", (senderAlert, args) =>
                    {
                        dialogo.Dispose();
                        alerta.Dispose();//dispose alerta
                        GC.Collect();
                    });
                    dialogo = alerta.Create();
                    dialogo.Show();//mostra o diálogo
                }
                catch (Exception ex)
                {
                    tErro.Text = ex.Message;
                }

            };

                pb = FindViewById<ProgressBar>(Resource.Id.pbTeste);
            config = PreferenceManager.GetDefaultSharedPreferences(this);

            // Preference keys and defaults: filial 0, vendedor 0, prodzero true, sovendedor false,
            // grupo 0, exppedidos false, naofinanceiro false.
            filial = config.GetLong("filial", 0);
            vendedor = config.GetLong("vendedor", 0);
            prodzero = config.GetBoolean("prodzero", true);
            sovend = config.GetBoolean("sovendedor", false);
            grupo = config.GetLong("grupo", 0);
            exppedidos = config.GetBoolean("exppedidos", false);
            naofinan = config.GetBoolean("naofinanceiro", false);
            publico.atacado = config.GetBoolean("preco", false);
            // espera is stored in seconds and turned into milliseconds for every Task.Wait timeout
            // in this file. For example, the default 30 becomes 30000, a 30-second limit per API
            // call.
            publico.espera = config.GetInt( "espera", 30);
            publico.espera *= 1000;
            // Shows db.LocalArquivo() in the status line until a handler or the probe result
            // replaces it.
            tErro.Text = db.LocalArquivo( );
            

            // The probe decides the path used by every handler. When it is true, all reads and
            // writes go through publico.AcessarApi; when it is false, each handler opens a
            // MySqlConnection from the stored host, port, schema, user and password.
            publico.apiready = VerificarServico();
            if (publico.apiready == false) { tErro.Text = "ATENÇÃO: Servidor inacessível..."; }
        }
        catch (Exception ex)
        {
            Toast.MakeText(this, ex.Message, ToastLength.Long).Show();            
            Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            publico.gravarelog("comunic", ex.Message, ex.ToString());
        }
    }

    /// <summary>
    /// Toggles between the two configured servers. The "servidor" preference is the local one and
    /// "servremoto" the remote one; serv.servidor and the saved "acesso" flag are updated together.
    /// </summary>
    private void AltServClick(object sender, EventArgs e)
    {
        tErro.Text = "";
        if (publico.remoto)
        {
            bAltServ.Text = "Servidor Local"; publico.remoto = false;
            serv.servidor = config.GetString("servidor", "");
            editar = config.Edit();
            editar.PutBoolean( "acesso", false);
            editar.Apply();


        }
        else
        {
            bAltServ.Text = "Servidor Remoto";
            publico.remoto = true;
            editar = config.Edit();
            serv.servidor = config.GetString("servremoto", "");
            editar.PutBoolean("acesso", true);
            editar.Apply();
        }
        // Probes again after switching so publico.apiready always describes the server just
        // selected, not the previous one.
        publico.apiready = VerificarServico();
        if (publico.apiready == false) { tErro.Text = "ATENÇÃO: Servidor inacessível..."; }
    }
    /// <summary>
    /// Sends a CONECTADO request and returns true only when all three hold: the call finished
    /// within 4000 ms, AcessarApi returned true, and publico.dados.msg reads exactly CONECTADO
    /// after trimming. Any other reply text is toasted and logged as the server's message.
    /// </summary>
    private Boolean VerificarServico( )
    {
        Boolean resultado = false;
        string comando = "";
        try
        {
            // Every API request in this file has the same JSON shape: tipo names the operation,
            // comando carries text encoded by publico.TextoTo64, and nomebd names the database.
            // Here the command text is just the fixed word encoded the same way.
            comando = "{ \"tipo\" : \"CONECTADO\", \"comando\" : \"" + publico.TextoTo64("nada") + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
            // resultado is only assigned when AcessarApi returns. The outcome is therefore read
            // from resultado, not from the return value of Wait, and a call still running after
            // 4000 ms leaves it false.
            Task.Run(() => { return resultado = publico.AcessarApi(comando, this, 3).Result; }).Wait(4000);
            if (resultado == true)
            {
                // A completed call can still carry a refusal or error text in publico.dados.msg,
                // so the exact word is checked before the server counts as reachable.
                if (publico.dados.msg.Trim() != "CONECTADO")
                {
                    Toast.MakeText(this, publico.dados.msg.Trim(), ToastLength.Long).Show();                    
                    Toast.MakeText(this, publico.dados.msg.Trim(), ToastLength.Long).Show();
                    Toast.MakeText(this, publico.dados.msg.Trim(), ToastLength.Long).Show();
                    publico.gravarelog("comunic", publico.dados.msg, publico.dados.msg);

                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            publico.gravarelog("comunic", ex.Message, ex.ToString());
            return false;
        }
    }
    /// <summary>
    /// Replaces all local clients and obras with the server's set for this seller or route. It
    /// refuses to start while any local client or obra is still marked new, because the wipe would
    /// lose them.
    /// </summary>
    private async Task ImpCliClick(object sender, EventArgs e)
    {
        Clientes m;
        // These locals shadow the fields of the same names and are reloaded from preferences
        // below, so this import always uses the saved values.
        Boolean sovend = false;
        long vendedor = 0;
        XmlDocument d = new XmlDocument();
        Obras o;

        int icli = 0, iobr = 0;
        string s = "";
        try
        {
            tErro.Text = "A g u a r d e . . .";
            // db.con is used right after this, so the local connection must be ready before the
            // pending-record checks.
            if (db.IniciarCON() == false)
            {
                tErro.Text = db.resultado;
                return;
            }

            // A count above zero means some client is still only on the device. Importing now
            // would delete it before ExportarClientes sends it.
            var temnovos = db.con.ExecuteScalar<int>("SELECT COUNT(Cliente) FROM Clientes WHERE (Novo = 1);");
            if (temnovos > 0)
            {
                tErro.Text = "Ainda há clientes novos que não foram transferidos para o servidor...";
                publico.gravarelog("comunic", "Ainda há clientes novos que não foram transferidos para o servidor...", "Ainda há clientes novos que não foram transferidos para o servidor...");
                return;
            }

            // The same guard for obras: any row with nova other than 0 still waits for export.
            temnovos = db.con.ExecuteScalar<int>("SELECT COUNT(Id) FROM Obras WHERE (nova <> 0);");
            if (temnovos > 0)
            {
                tErro.Text = "Ainda há obras novas que não foram transferidos para o servidor...";
                return;
            }

            // The local tables are emptied before the server is read. A later failure therefore
            // leaves them empty until an import completes.
            if (db.ExecutarCMD("DELETE FROM Clientes;") == false)
            {
                tErro.Text = "Erro limpando clientes: " + db.resultado;
                return;
            }

            if( db.ExecutarCMD("DELETE FROM Obras;") == false)
            {
                tErro.Text = "Erro limpando obras: " + db.resultado;
                return;
            }

            // Both the field servidor (for cs) and serv.servidor are taken from the preference
            // that matches publico.remoto.
            if (publico.remoto)
            {
                servidor = config.GetString("servremoto", ""); serv.servidor = config.GetString("servremoto", "");                
            }
            else
            {
                servidor = config.GetString("servidor", ""); serv.servidor = config.GetString("servidor", "");                
            }

            // Only the direct path needs credentials; the port defaults to 3306 when none is
            // saved.
            if ( publico.apiready == false)
            {
                user = config.GetString("user", "");
                senha = config.GetString("senha", "");
                esquema = config.GetString("esquema", "");
                porta = config.GetLong("porta", 3306);

                // Connection string for the direct MySQL path, rebuilt each time from the current
                // preferences.
                cs = @"Server = " + servidor + "; Port = " + porta.ToString() + "; database = " + esquema + "; User Id = " + user + "; Password = " + senha + "; charset = utf8";

                await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); });
            }
            rota = config.GetLong("rota", 0);
            sovend = config.GetBoolean("sovendedor", false);
            vendedor = config.GetLong("vendedor", 0);
            // Column order here must match the ItemArray indices used in the loop below, from 0
            // for Cliente to 15 for TipoPreco. Venctos is read by name, and the LEFT JOIN to fp
            // leaves it null when the client has no matching SemImp.
            qry = "SELECT c.Cliente, c.Nome, c.Fantasia, c.CPFCNPJ, c.RGIEST, c.CEP, c.Endereco, c.Numero, c.Complemento, c.Bairro, c.Cidade, c.UF, c.Telefone1, c.Telefone2, c.EMail, c.TipoPreco, f.Venctos FROM clientes c LEFT JOIN fp f ON c.SemImp = f.Id ";
            // Example: with sovend true, vendedor 3 and rota 0 the query gets the
            // clientesporvendedor join plus WHERE (v.Vendedor = 3). With sovend false and rota 0
            // there is no filter and every client is read.
            if (sovend == true)
            {
                if (rota != 0) { qry += "INNER JOIN clientesporvendedor v ON c.Cliente = v.Cliente WHERE ((v.Vendedor = " + vendedor.ToString() + ") AND (c.Rota = " + rota.ToString() + ")) "; }
                else { qry += "INNER JOIN clientesporvendedor v ON c.Cliente = v.Cliente WHERE (v.Vendedor = " + vendedor.ToString() + ") "; }
            }
            else
            {
                if (rota > 0) { qry += "WHERE (c.Rota = " + rota.ToString() + ") "; }
            }
            qry += "ORDER BY c.Cliente;";

            // Direct path: the adapter fills a fresh tab on the thread pool and is disposed at
            // once.
            if (publico.apiready == false) { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); }
            if (publico.apiready == true)
            {
                // API path: the same SQL is sent as a LERDADOS request, and the reply is turned
                // back into a DataTable below.
                s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                // Pattern used for every API call in this file: Wait returns false when the call
                // has not finished within publico.espera milliseconds, and "&& result" also
                // requires AcessarApi itself to return true. With espera at 30000, a reply after
                // 31 s counts as failure even if it later succeeds.
                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                if (result == false) { tErro.Text = "Importar Cliente: Erro api..."; 
                publico.gravarelog("comunic", "Importar Cliente Erro Api", "Importar Cliente Erro Api");
                return;  }

                // A non-empty publico.dados.erro means the server answered but rejected the query,
                // so the import stops and logs that text.
                if (publico.dados.erro.Trim() != "") { tErro.Text = "Importar Cliente: API: " + publico.dados.erro;
                    publico.gravarelog("comunic", publico.dados.erro, publico.dados.erro);
                    return; }

                // The reply carries a schema and data, both decoded with TextoFrom64 before
                // MontarTabela rebuilds the table. A null table is treated as failure, and
                // publico.erro supplies the reason.
                tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                if (tab == null)
                {
                    tErro.Text = "Importar Cliente: " + publico.erro;
                    publico.gravarelog("comunic", publico.erro, publico.erro);
                   
                    return;
                }
                GC.Collect();
            }
            pb.Max = tab.Rows.Count;
            pb.Progress = 0;
            for (int i = 0; i <= (tab.Rows.Count - 1); i++)
            {
                m = new Clientes();
                // Positional reads follow the SELECT order. A DBNull in Cliente or CEP makes
                // Convert.ToInt32 throw, which ends the whole import in the outer catch.
                m.Cliente = Convert.ToInt32(tab.Rows[i].ItemArray[0]);
                m.Nome = tab.Rows[i].ItemArray[1].ToString();
                m.Fantasia = tab.Rows[i].ItemArray[2].ToString();
                m.CNPJ = tab.Rows[i].ItemArray[3].ToString();
                m.IE = tab.Rows[i].ItemArray[4].ToString();
                m.CEP = Convert.ToInt32(tab.Rows[i].ItemArray[5]);
                m.Logradouro = tab.Rows[i].ItemArray[6].ToString();
                m.Numero = tab.Rows[i].ItemArray[7].ToString();
                m.Complemento = tab.Rows[i].ItemArray[8].ToString();
                m.Bairro = tab.Rows[i].ItemArray[9].ToString();
                m.Cidade = tab.Rows[i].ItemArray[10].ToString();
                m.UF = tab.Rows[i].ItemArray[11].ToString();
                m.Fone1 = tab.Rows[i].ItemArray[12].ToString();
                m.Fone2 = tab.Rows[i].ItemArray[13].ToString();
                m.EMail = tab.Rows[i].ItemArray[14].ToString();
                m.Preco = tab.Rows[i].ItemArray[15].ToString();
                m.pagtos = "";
                // The DBNull test is needed because the LEFT JOIN can leave Venctos empty; in that
                // case pagtos stays as the empty string set just above.
                if (DBNull.Value.Equals(tab.Rows[i]["Venctos"]) == false) { m.pagtos = tab.Rows[i]["Venctos"].ToString().Trim(); }
                // Imported clients start with Novo and Atual false, so the export methods do not
                // treat them as new.
                m.Novo = false;
                m.Atual = false;

                // The first failed insert stops the import. Rows already inserted stay, and the
                // obra step is skipped.
                if (db.IncluirCliente(m) == false)
                {
                    tErro.Text = db.resultado;
                    publico.gravarelog("comunic", db.resultado, db.resultado);
                    return;
                }
                icli++;
                tErro.Text = (i + 1).ToString() + " Clientes de " + tab.Rows.Count.ToString();
            }
            tab.Dispose();
            GC.Collect();

            //AGORA OBRAS (CLICC) ---------------------------------------------------------------------------------
            try
            {
                // Obras (clientescc rows) are filtered with the same seller and route rules as the
                // clients, through the join to clientes.
                qry = @"SELECT o.* FROM clientescc o INNER JOIN clientes c ON o.Cliente = c.Cliente ";
                if (sovend == true)
                {
                    if (rota != 0) { qry += "INNER JOIN clientesporvendedor v ON c.Cliente = v.Cliente WHERE ((v.Vendedor = " + vendedor.ToString() + ") AND (c.Rota = " + rota.ToString() + ")) "; }
                    else { qry += "INNER JOIN clientesporvendedor v ON c.Cliente = v.Cliente WHERE (v.Vendedor = " + vendedor.ToString() + ") "; }
                }
                else
                {
                    if (rota > 0) { qry += "WHERE (c.Rota = " + rota.ToString() + ") "; }
                }
                qry += "ORDER BY o.Cliente, o.Id;";

                if (publico.apiready == false)
                {
                    // The direct path opens a new connection here before filling tab with the obra
                    // rows.
                    await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); }); await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); });
                }
                if (publico.apiready == true)
                {
                    s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    // From here the API failures only set tErro and return: unlike the client step
                    // above, they are not logged.
                    if (result == false) { tErro.Text = "Importar CC: Erro api...";  return; }
                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Importar CC: API: " + publico.dados.erro; return; }
                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    if (tab == null)
                    {
                        tErro.Text = "Importar CC: " + publico.erro;                        
                        return;
                    }
                    GC.Collect();
                }
                if (tab.Rows.Count > 0)
                {
                    for (int i = 0; i < tab.Rows.Count; i++)
                    {
                        o = new Obras();
                        o.id = long.Parse(tab.Rows[i]["Id"].ToString());
                        o.cliente = long.Parse(tab.Rows[i]["Cliente"].ToString());
                        o.descricao = tab.Rows[i]["Descricao"].ToString().Trim();
                        // Only an Obs holding the "<local>" marker is parsed. The tags read are
                        // the same ones ExportarClientes writes when it sends obras, and any tag
                        // that is missing leaves its field unset.
                        if (tab.Rows[i]["Obs"].ToString().IndexOf("<local>") != -1)
                        {
                            // LoadXml throws on malformed text. That exception reaches the inner
                            // catch, which ends the obra import while keeping the clients already
                            // inserted.
                            d.LoadXml(tab.Rows[i]["Obs"].ToString());
                            if (d.GetElementsByTagName("endereco").Count > 0)
                            { o.endereco = d.GetElementsByTagName("endereco").Item(0).InnerText.Trim(); }
                            if (d.GetElementsByTagName("numero").Count > 0)
                            { o.numero = d.GetElementsByTagName("numero").Item(0).InnerText.Trim(); }
                            if (d.GetElementsByTagName("complemento").Count > 0)
                            { o.complemento = d.GetElementsByTagName("complemento").Item(0).InnerText.Trim(); }
                            if (d.GetElementsByTagName("bairro").Count > 0)
                            { o.bairro = d.GetElementsByTagName("bairro").Item(0).InnerText.Trim(); }
                            if (d.GetElementsByTagName("cidade").Count > 0)
                            { o.cidade = d.GetElementsByTagName("cidade").Item(0).InnerText.Trim(); }
                            if (d.GetElementsByTagName("uf").Count > 0)
                            { o.uf = d.GetElementsByTagName("uf").Item(0).InnerText.Trim(); }
                            if (d.GetElementsByTagName("contrato").Count > 0)
                            { o.contrato = d.GetElementsByTagName("contrato").Item(0).InnerText.Trim(); }
                            if (d.GetElementsByTagName("pedido").Count > 0)
                            { o.pedido = d.GetElementsByTagName("pedido").Item(0).InnerText.Trim(); }
                        }
                        // Imported obras are marked not new, which keeps them out of
                        // ListarObrasNovas during export.
                        o.nova = false;
                        db.IncluirObra(o);
                        iobr++;
                        tErro.Text = (i + 1).ToString() + " Obras de " + tab.Rows.Count.ToString();
                    }
                }
                // icli and iobr count the rows passed to the insert calls, so the summary gives
                // clients and obras separately.
                tErro.Text = "Importados " + icli.ToString() + " Clientes/" + iobr.ToString() + " Obras...";
                tab.Dispose();
                GC.Collect();
            }
            catch (Exception f)
            { Toast.MakeText(this, f.ToString(), ToastLength.Long).Show();
                Toast.MakeText(this, f.ToString(), ToastLength.Long).Show();
            }
            GC.Collect();
        }
        catch (Exception f)
        {
            // Any failure outside the obra step ends up here. Its message replaces the progress
            // text, and local rows inserted so far remain.
            tErro.Text = "Importar Clientes: " + f.Message;            
        }
    }
    //-----------------------------------------------------------------------------
    private async Task ImpContasClick(object sender, EventArgs e)
    {
        // Asks before ImportarContas runs, because that method deletes every local Contas row,
        // including receipts not yet sent. "Não" closes the dialog and does nothing else.
        Android.App.AlertDialog.Builder alerta = new Android.App.AlertDialog.Builder(this);
        alerta.SetTitle("Importar Contas?");
        alerta.SetMessage("Isto apagará o registro de contas atual. Contas recebidas não transmitidas serão perdidas. Continuar?");
        alerta.SetNegativeButton("Não", (senderAlert, args) =>
        {
        });
        // Only the positive button starts the import; it awaits ImportarContas inside the dialog
        // callback.
        alerta.SetPositiveButton("Sim", async (senderAlert, args) =>
        {
            await ImportarContas();
        });
        Android.App.Dialog dialog = alerta.Create();//cria o objeto do alerta
        dialog.Show();//mostra o diálogo
    }
    //-----------------------------------------------------------------------------
    private async Task ImportarContas()
    {
        // Replaces the local Contas table with the server's open receivables (Condicao 'A'),
        // filtered by seller or route the same way as the client import.
        Contas c;
        
        Boolean sovend = false;
        long vendedor = 0;
        string s = "";
        try
        {
            tErro.Text = "A g u a r d e . . .";            
            if (db.IniciarCON() == false)
            {
                tErro.Text = db.resultado;
                return;
            }
            // Contas is emptied before the server is read, so a failed read leaves it empty.
            if (db.ExecutarCMD("DELETE FROM Contas;") == false)
            {
                tErro.Text = "Erro limpando contas: " + db.resultado;
                return;
            }

            if (publico.remoto)
            {
                servidor = config.GetString("servremoto", ""); serv.servidor = config.GetString("servremoto", "");                
            }
            else
            {
                servidor = config.GetString("servidor", ""); serv.servidor = config.GetString("servidor", "");                
            }
            if (publico.apiready == false)
            {
                user = config.GetString("user", "");
                senha = config.GetString("senha", "");
                esquema = config.GetString("esquema", "");
                porta = config.GetLong("porta", 3306);

                cs = @"Server = " + servidor + "; Port = " + porta.ToString() + "; database = " + esquema + "; User Id = " + user + "; Password = " + senha + "; charset = utf8";
            }

            if (publico.apiready == false)
            {
                await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); });
            }
            rota = config.GetLong("rota", 0);
            sovend = config.GetBoolean("sovendedor", false);
            vendedor = config.GetLong("vendedor", 0);
            // Saldo is computed on the server as Valor minus Pago. For example, a 100.00 title
            // with 30.00 paid arrives with Saldo 70.00.
            qry = "SELECT r.Controle, r.Cliente, r.Emissao, r.Vencto, r.Valor, (r.Valor - r.Pago) as Saldo, r.Carteira FROM areceber r ";
            // With sovend true and rota 5, receivables are limited to clients linked to the
            // vendedor and on route 5. With sovend false and rota 0, every open receivable is
            // read.
            if (sovend == true)
            {
                if (rota != 0) { qry += "INNER JOIN clientesporvendedor v ON r.Cliente = v.Cliente INNER JOIN clientes c ON r.Cliente = c.Cliente WHERE ((v.Vendedor = " + vendedor.ToString() + ") AND (r.Condicao = 'A') AND (c.Rota = " + rota.ToString() + ")) "; }
                else { qry += "INNER JOIN clientesporvendedor v ON r.Cliente = v.Cliente WHERE ((v.Vendedor = " + vendedor.ToString() + ") AND (r.Condicao = 'A')) "; }
            }
            else
            {
                if (rota > 0) { qry += "INNER JOIN clientes c ON r.Cliente = c.Cliente WHERE ((c.Rota = " + rota.ToString() + ") AND (r.Condicao = 'A')) "; }
                else { qry += "WHERE (r.Condicao = 'A') "; }
            }
            qry += "ORDER BY r.Controle;";

            if (publico.apiready == false) { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); }
            if (publico.apiready == true)
            {
                s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                if (result == false) { tErro.Text = "Importar Contas: Erro api..."; return; }
                if (publico.dados.erro.Trim() != "") { tErro.Text = "Importar Contas: API: " + publico.dados.erro; return; }
                tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                if (tab == null)
                {
                    tErro.Text = "Importar Contas: " + publico.erro;                    
                    return;
                }
                GC.Collect();
            }

            pb.Max = tab.Rows.Count;
            pb.Progress = 0;
            // DateTime.Parse and double.Parse use the device culture on the text that ToString
            // produced from the table values. A value that does not parse throws, and the catch
            // ends the import with the rows inserted so far.
            for (int i = 0; i <= (tab.Rows.Count - 1); i++)
            {
                c = new Contas();
                // The server's Controle becomes the local Id. ExportarRecebimentos later sends
                // that Id back as the areceber Controle to update.
                c.Id = long.Parse(tab.Rows[i]["Controle"].ToString());
                c.Cliente = long.Parse(tab.Rows[i]["Cliente"].ToString());
                c.Emissao = DateTime.Parse(tab.Rows[i]["Emissao"].ToString());
                c.Vencto = DateTime.Parse(tab.Rows[i]["Vencto"].ToString());
                c.VlrOriginal = double.Parse(tab.Rows[i]["Valor"].ToString());
                c.VlrSaldo = double.Parse(tab.Rows[i]["Saldo"].ToString());
                // Imported titles start unpaid locally: VlrPago 0, Status "A", cartpagto 0,
                // receber false.
                c.VlrPago = 0;
                c.Status = "A";
                c.carteira = long.Parse(tab.Rows[i]["Carteira"].ToString());
                c.cartpagto = 0;
                c.receber = false;
                if (db.IncluirConta(c) == false)
                {
                    tErro.Text = db.resultado;                    
                    return;
                }
                // The progress bar is advanced through RunOnUiThread, once per inserted title.
                RunOnUiThread(() => { pb.IncrementProgressBy(1); });
            }
            tErro.Text = "Importadas " + tab.Rows.Count.ToString() + " contas...";
            tab.Dispose();
            GC.Collect();

        }
        catch (Exception f)
        {
            tErro.Text = "Importar Contas: " + f.Message;            
        }
    }
    //-------------------------------------------------------------------------------------------------
    private async Task ImpProdClick(object sender, EventArgs e)
    {
        // Imports products, alternative units, barcodes and grades in that order. The first three
        // are read in pages of 250 rows. When the seller has an open load (carregamento not
        // Acertado), stock comes from that load's carregamento_saldo instead of produtos.Estoque.
        int j = 0, i = 0, y = 0;
        Produtos p = new Produtos();
        Grade gra = new Grade();
        int prods = 0, grads = 0, cbars = 0, ualts = 0, impo = 0;
        Produtos a;
        ualternativa x;
        codigobarras z;
        string s = "";
        long carga = 0;
        int inicio = 0;
        try
        {
            // publico.processando blocks a second start while an import runs. Every return after
            // it is set, and the catch, set it back to false.
            if (publico.processando == true)
            {
                return;
            }
            tErro.Text = "A g u a r d e . . .";
            publico.processando = true;

            if (publico.remoto)
            {
                servidor = config.GetString("servremoto", ""); serv.servidor = config.GetString("servremoto", "");
            }
            else
            {
                servidor = config.GetString("servidor", ""); serv.servidor = config.GetString("servidor", "");
            }

            if (publico.apiready == false)
            {
                user = config.GetString("user", "");
                senha = config.GetString("senha", "");
                esquema = config.GetString("esquema", "");
                porta = config.GetLong("porta", 3306);

                // The direct path gets longer connection and command timeouts (180 s) here because
                // the product queries can be large.
                cs = @"Server = " + servidor + "; Port = " + porta.ToString() + "; database = " + esquema + "; User Id = " + user + "; Password = " + senha + "; charset = utf8; Connection TimeOut = 180; Default Command Timeout = 180;";
            }

            if (publico.apiready == false)
            {
                await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); });
            }

            // Looks for the seller's open load. carga stays 0 when none exists or when the lookup
            // fails, and the queries below then use plain product stock.
            qry = "SELECT Id FROM carregamento WHERE ((Vendedor = " + vendedor.ToString() + ") AND (Acertado = False));";
            
            if (publico.apiready == false)
            {
                // A failing direct query sets tab to null. The try below then throws on tab.Rows
                // and falls back to carga 0.
                try
                {
                    await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); });
                    
                }
                catch ( Exception ex)
                { tab = null; }
            }
            if (publico.apiready == true)
            {
                
                s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                if ( result == true)
                {
                    if (publico.dados.erro.Trim() == "")
                    {
                        tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    }
                }                
                GC.Collect();
            }
            carga = 0;
            try
            {
                // Only the first row's Id is used when several open loads exist.
                if (tab.Rows.Count > 0) { carga = long.Parse(tab.Rows[0]["Id"].ToString()); }
                tab.Dispose();
            }
            catch (Exception eo)
            {
                carga = 0;
            }            

            impo = 0;
            inicio = 0;
            // Page loop: inicio moves forward by 250 until a page returns fewer than 250 rows or
            // none at all.
            while( 0 == 0)
            {
                if (carga == 0)
                {
                    // Without a load, stock is p.Estoque. With a load, the join to
                    // carregamento_saldo replaces it with s.Saldo for that load, and products not
                    // in the load are left out.
                    qry = "SELECT p.CodProduto, p.DescricaoCurta, g.Descricao, p.UnidadeVenda, p.PrecoBaseVenda, p.PrecoAtacado, p.PrecoCusto, p.Estoque, p.NCM FROM produtos p INNER JOIN gruposprodutos g ON p.CodGrupo = g.CodGrupo WHERE (";
                }
                else
                {
                    qry = "SELECT p.CodProduto, p.DescricaoCurta, g.Descricao, p.UnidadeVenda, p.PrecoBaseVenda, p.PrecoAtacado, p.PrecoCusto, s.Saldo as Estoque, p.NCM FROM produtos p INNER JOIN gruposprodutos g ON p.CodGrupo = g.CodGrupo  INNER JOIN carregamento_saldo s ON p.CodProduto = s.Produto WHERE (";
                }
                // filial 0 disables the branch filter. Otherwise products of branch 0 and of the
                // configured branch are both accepted.
                if (filial != 0) { qry += "((p.Filial = 0) OR (p.Filial = " + filial.ToString() + ")) AND "; }
                if (prodzero == false) 
                {
                    if (carga == 0) { qry += "(p.Estoque > 0) AND "; }
                    else { qry += "(s.Saldo > 0) AND "; }
                }
                if (grupo != 0) { qry += "(p.CodGrupo = " + grupo.ToString() + ") AND "; }
                if (carga != 0) { qry += "(s.Carregamento = " + carga.ToString() + ") AND "; }
                // Every condition above ends with "AND", so the fixed (p.Inativo = 0) closes the
                // WHERE group. Example: with inicio 500, the query ends in LIMIT 500,250, which
                // reads rows 501 to 750.
                qry += "(p.Inativo = 0)) ORDER BY CodProduto LIMIT " + inicio.ToString() + ",250;";

                if (publico.apiready == false)
                {
                    await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); });
                }
                if (publico.apiready == true)
                {
                    s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    if (result == false) { tErro.Text = "Importar Produtos: Erro api...";
                        publico.processando = false;
                        return;
                    }
                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Importar Produtos: API: " + publico.dados.erro;
                        publico.processando = false;
                        return;
                    }
                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    if (tab == null)
                    {
                        tErro.Text = "Importar Produtos: " + publico.erro;
                        publico.processando = false;
                        return;
                    }
                    GC.Collect();
                }                
                j = tab.Rows.Count;
                // An empty first page stops before the delete below, so the local products are
                // kept when the server returns none.
                if (j == 0) { break; }
                // The local table is cleared only once, on the first non-empty page. Later pages
                // add to it.
                if (tab.Rows.Count > 0 && inicio == 0)
                {                               
                    db.ExecutarCMD("DELETE FROM Produtos");
                }
                y = 0; 
                for (i = 0; i < j; i++)
                {

                    // A product already present locally is skipped, so a repeated CodProduto
                    // across pages is inserted once.
                    a = db.LocalizarUmProduto(long.Parse(tab.Rows[i]["CodProduto"].ToString()));
                    if (a == null)
                    {
                        y = i;
                        p = new Produtos();
                        // Positional reads follow the SELECT order: 0 for CodProduto through 7 for
                        // stock. NCM and PrecoCusto are then read by name, and the name-based
                        // Custo is the value that stays.
                        p.Produto = Convert.ToInt32(tab.Rows[y].ItemArray[0]);
                        p.Descricao = tab.Rows[y].ItemArray[1].ToString(); p.Grupo = tab.Rows[y].ItemArray[2].ToString();
                        p.Unidade = tab.Rows[y].ItemArray[3].ToString(); p.Preco1 = Convert.ToDouble(tab.Rows[y].ItemArray[4]);
                        p.Preco2 = Convert.ToDouble(tab.Rows[y].ItemArray[5]); p.Custo = Convert.ToDouble(tab.Rows[y].ItemArray[6]);
                        p.Substituido = false; p.Disponivel = Convert.ToDouble(tab.Rows[y].ItemArray[7]);
                        p.Imagem = "";
                        p.Image1 = "";
                        p.ncm = tab.Rows[i]["NCM"].ToString().Trim();
                        p.Custo = double.Parse(tab.Rows[i]["PrecoCusto"].ToString());
                        prods++;
                        // A failed insert only shows db.resultado; the loop keeps going with the
                        // next row.
                        if (db.IncluirProduto(p) == false)
                        {
                            tErro.Text = db.resultado;
                            
                        }
                        impo++;
                    }
                }
                tab.Dispose();
                GC.Collect();
                // Example with 600 matching products: pages of 250, 250 and 100 rows, and the
                // third page ends the loop. With exactly 500, a fourth query returns 0 rows and
                // the check above ends it.
                if (j < 250) { break; }
                inicio += 250;
            }

            impo = 0; inicio = 0;
            while (0 == 0)
            {
                if (carga == 0)
                {
                    // Alternative units follow the same filters as the products, plus the join to
                    // paraapp on the product's group. The stock test for a load uses s.Qtde here
                    // instead of s.Saldo.
                    qry = "SELECT u.* FROM prod_ualt u INNER JOIN produtos p ON u.Produto = p.CodProduto INNER JOIN gruposprodutos g ON p.CodGrupo = g.CodGrupo  INNER JOIN paraapp a ON p.CodGrupo = a.Grupo WHERE (";
                }
                else
                {
                    qry = "SELECT u.* FROM prod_ualt u INNER JOIN produtos p ON u.Produto = p.CodProduto INNER JOIN gruposprodutos g ON p.CodGrupo = g.CodGrupo  INNER JOIN paraapp a ON p.CodGrupo = a.Grupo INNER JOIN carregamento_saldo s ON u.Produto = s.Produto WHERE (";
                }
                if (filial != 0) { qry += "((p.Filial = 0) OR (p.Filial = " + filial.ToString() + ")) AND "; }
                if (prodzero == false)
                {
                    if (carga == 0) { qry += "(p.Estoque > 0) AND "; }
                    else { qry += "(s.Qtde > 0) AND "; }
                }
                if (grupo != 0) { qry += "(p.CodGrupo = " + grupo.ToString() + ") AND "; }
                if (carga != 0) { qry += "(s.Carregamento = " + carga.ToString() + ") AND "; }
                qry += "(p.Inativo = 0)) ORDER BY u.Produto LIMIT " + inicio.ToString() + ",250;";

                if (publico.apiready == false)
                {
                    await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); });
                }
                if (publico.apiready == true)
                {
                    s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    if (result == false) { tErro.Text = "Importar Alternativas: Erro api...";
                        publico.processando = false;
                        return;
                    }
                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Importar Alternativas: API: " + publico.dados.erro;
                        publico.processando = false;
                        return;
                    }
                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    if (tab == null) 
                    { 
                        tErro.Text = "Importar Alternativas: " + publico.erro;
                        publico.processando = false;
                        return;
                    }
                    GC.Collect();
                }
                j = tab.Rows.Count;
                if (j == 0) { break; }
                if (tab.Rows.Count > 0 && inicio == 0)
                {
                    // As with products, ualternativa is cleared only when the first page has rows.
                    db.ExecutarCMD("DELETE FROM ualternativa");
                }
                y = 0; 
                for ( i = 0; i <  j; i++)
                {
                    // When an alternative already exists for the product, its prices, unit and
                    // factor are overwritten. The old row is deleted and the record inserted
                    // again, so the last row read wins.
                    x = db.LocalizarAlternativa(long.Parse(tab.Rows[i]["Produto"].ToString()));
                    if (x == null)
                    {
                        y = i; x = new ualternativa();                          
                        x.produto = long.Parse(tab.Rows[i]["Produto"].ToString());
                        x.varejo = double.Parse(tab.Rows[y]["PrecoV"].ToString());
                        x.atacado = double.Parse(tab.Rows[y]["PrecoA"].ToString());
                        x.sigla = tab.Rows[y]["Unidade"].ToString().Trim();
                        x.fator = double.Parse(tab.Rows[y]["Fator"].ToString());
                        ualts++;
                        if (db.IncluirAlternativa(x) == false)
                        {
                            tErro.Text = db.resultado;
                        }
                        tErro.Text = (i + 1).ToString() + " de " + j.ToString() + " Alternativas";                        
                    }
                    else
                    {
                        x.varejo = double.Parse(tab.Rows[i]["PrecoV"].ToString());
                        x.atacado = double.Parse(tab.Rows[i]["PrecoA"].ToString());
                        x.sigla = tab.Rows[i]["Unidade"].ToString().Trim();
                        x.fator = double.Parse(tab.Rows[i]["Fator"].ToString());
                        if (db.ExecutarCMD("DELETE FROM ualternativa WHERE produto = " + x.produto.ToString() + ";") == true)
                        {
                            ualts++;
                            if (db.IncluirAlternativa(x) == false)
                            {
                                tErro.Text = db.resultado;                                
                            }
                            tErro.Text = (i + 1).ToString() + " de " + j.ToString() + " Alternativas";
                        }
                    }
                }
                tab.Dispose();
                GC.Collect();
                if (j < 250) { break; }
                inicio += 250;
            }

            impo = 0; inicio = 0;
            while (0 == 0)
            {
                
                if (carga == 0)
                {
                    // Barcodes use the same join, filters and paging as the alternatives.
                    qry = "SELECT u.* FROM codbarras u INNER JOIN produtos p ON u.Produto = p.CodProduto INNER JOIN gruposprodutos g ON p.CodGrupo = g.CodGrupo  INNER JOIN paraapp a ON p.CodGrupo = a.Grupo WHERE (";
                }
                else
                {
                    qry = "SELECT u.* FROM codbarras u INNER JOIN produtos p ON u.Produto = p.CodProduto INNER JOIN gruposprodutos g ON p.CodGrupo = g.CodGrupo  INNER JOIN paraapp a ON p.CodGrupo = a.Grupo INNER JOIN carregamento_saldo s ON u.Produto = s.Produto WHERE (";
                }
                if (filial != 0) { qry += "((p.Filial = 0) OR (p.Filial = " + filial.ToString() + ")) AND "; }
                if (prodzero == false)
                {
                    if (carga == 0) { qry += "(p.Estoque > 0) AND "; }
                    else { qry += "(s.Qtde > 0) AND "; }
                }
                if (grupo != 0) { qry += "(p.CodGrupo = " + grupo.ToString() + ") AND "; }
                if (carga != 0) { qry += "(s.Carregamento = " + carga.ToString() + ") AND "; }
                qry += "(p.Inativo = 0)) ORDER BY u.Produto LIMIT " + inicio.ToString() + ",250;";

                if (publico.apiready == false)
                {
                    await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); });
                }
                if (publico.apiready == true)
                {
                    s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    if (result == false) { tErro.Text = "Importar C.Barras: Erro api...";
                        publico.processando = false;
                        return;
                    }
                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Importar C.Barras: API: " + publico.dados.erro;
                        publico.processando = false;
                        return;
                    }
                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    if (tab == null)
                    {
                        tErro.Text = "Importar C.Barras: " + publico.erro;
                        publico.processando = false;
                        return;
                    }
                    GC.Collect();
                }
                j = tab.Rows.Count;
                if (j == 0) { break; }
                if (tab.Rows.Count > 0 && inicio == 0)
                {
                    db.ExecutarCMD("DELETE FROM codigobarras");
                }
                y = 0; 
                for (i = 0; i < j; i++)
                {
                    // Only barcodes not already present are inserted, so a code repeated within
                    // the import is stored once.
                    z = db.LocalizarCBarra(tab.Rows[i]["CodBarra"].ToString());
                    if( z == null)
                    {
                        y = i; z = new codigobarras();
                        z.cbarra = tab.Rows[i]["CodBarra"].ToString().Trim();
                        z.produto = long.Parse(tab.Rows[i]["Produto"].ToString());
                        cbars++;
                        if (db.IncluirCBarra(z) == false) { tErro.Text = db.resultado; }
                        tErro.Text = (i + 1).ToString() + " de " + j.ToString() + " C.Barras";
                    }
                }
                tab.Dispose();
                GC.Collect();
                if (j < 250) { break; }
                inicio += 250;
            }

            // Grades are read unfiltered and in one query, without paging.
            qry = "SELECT * FROM grade;";

            if (publico.apiready == false)
            {
                // The direct path opens a new connection for this last query.
                await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); });
                await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); });
            }
            if (publico.apiready == true)
            {
                s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                if (result == false) { tErro.Text = "Importar Grades: Erro api...";
                    publico.processando = false;
                    return;
                }
                if (publico.dados.erro.Trim() != "") { tErro.Text = "Importar Grades: API: " + publico.dados.erro;
                    publico.processando = false;
                    return;
                }
                tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                if (tab == null)
                {
                    tErro.Text = "Importar Grades: " + publico.erro;
                    publico.processando = false;
                    return;
                }
                GC.Collect();
            }
            // The local Grade table is replaced only when the server returned rows.
            if (tab.Rows.Count > 0)
            {
                db.ExecutarCMD("DELETE FROM Grade;");
                for (i = 0; i < tab.Rows.Count; i++)
                {
                    // Local Ids are numbered from 1 in read order. Produto, Sigla and Descricao
                    // come from columns 0, 2 and 1 of grade.
                    gra.Id = i + 1;
                    gra.Produto = Convert.ToInt32(tab.Rows[i].ItemArray[0]);
                    gra.Sigla = tab.Rows[i].ItemArray[2].ToString();
                    gra.Descricao = tab.Rows[i].ItemArray[1].ToString();
                    grads++;
                    if (db.IncluirGrade(gra) == false) { tErro.Text = db.resultado; }
                }
            }                        
            tab.Dispose();
            // Only the product and grade counters appear in the final message.
            tErro.Text = "Importados: " + prods.ToString() + " produtos / " + grads.ToString() + " grades...";
            GC.Collect();
            publico.processando = false;

        }
        catch (Exception y5)
        {
            tErro.Text = "Importar Produtos: " + y5.Message;
            publico.processando = false;

        }
    }

    private async Task ImpImgProdClick(object sender, EventArgs e)
    {
        // Copies product images from prod_imagem into products already stored locally. It does not
        // create products, and it never clears an existing image.
        int i = 0;
        Produtos p = new Produtos();
        long codprod = 0;
        string s = "";
        try
        {
            
            if (publico.remoto)
            {
                servidor = config.GetString("servremoto", ""); serv.servidor = config.GetString("servremoto", "");
            }
            else
            {
                servidor = config.GetString("servidor", ""); serv.servidor = config.GetString("servidor", "");
            }

            if (publico.apiready == false)
            {
                user = config.GetString("user", "");
                senha = config.GetString("senha", "");
                esquema = config.GetString("esquema", "");
                porta = config.GetLong("porta", 3306);

                cs = @"Server = " + servidor + "; Port = " + porta.ToString() + "; database = " + esquema + "; User Id = " + user + "; Password = " + senha + "; charset = utf8; Connection TimeOut = 180; Default Command Timeout = 180;";
            }

            if (publico.apiready == false)
            {
                await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); });
            }

                        
            // The branch condition is always present. With filial 0, both halves test Filial = 0,
            // so only shared products match.
            qry = "SELECT i.* FROM prod_imagem i INNER JOIN produtos p ON i.Produto = p.CodProduto WHERE (((p.Filial = " + filial.ToString() + ") OR (p.Filial = 0))";
            if (prodzero == false) { qry += " AND (p.Estoque > 0)"; }
            if (grupo != 0) { qry += " AND (p.CodGrupo = " + grupo.ToString() +")"; }
            qry += ") ORDER BY i.Produto;";

            if (publico.apiready == false) { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); }
            if (publico.apiready == true)
            {
                s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                if (result == false) { tErro.Text = "Importar Imagens: Erro api...";  return; }
                if (publico.dados.erro.Trim() != "") { tErro.Text = "Importar Imagens: API: " + publico.dados.erro; return; }
                tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                if (tab == null) 
                { 
                    tErro.Text = "Importar Imagens: " + publico.erro;
                    
                    return; 
                }
                GC.Collect();
            }
            if (tab.Rows.Count > 0)
            {                               
                for (i = 0; i < tab.Rows.Count; i++)
                {
                    codprod = long.Parse(tab.Rows[i]["Produto"].ToString());                    
                    // Images for products missing locally are skipped.
                    p = db.LocalizarUmProduto(codprod);
                    if (p != null)
                    {
                        // Only non-blank columns overwrite the stored image, so an empty Imagem2
                        // keeps whatever Image1 already held.
                        if (tab.Rows[i]["Imagem"].ToString().Trim() != "") { p.Imagem = tab.Rows[i]["Imagem"].ToString(); }
                        if (tab.Rows[i]["Imagem2"].ToString().Trim() != "") { p.Image1 = tab.Rows[i]["Imagem2"].ToString(); }
                        db.AtualizarProduto(p);
                    }                    
                }
            }
            tab.Dispose();
            tErro.Text = "Imagens importadas...";
            GC.Collect();
        }
        catch (Exception y5)
        {
            // Failures here are toasted but not written to tErro, so the status line keeps its
            // last text.
            Toast.MakeText(this, "Imagens: " + y5.Message, ToastLength.Long).Show();
            Toast.MakeText(this, "Imagens: " + y5.Message, ToastLength.Long).Show();
            
        }
    }


    //-------------------------------------------------------------------------------------------------
    private async Task ImpEmpClick(object sender, EventArgs e)
    {
        // Replaces the local company record and the payment carteiras with the server's data for
        // the configured branch. In API mode it also reads the monthly interest rate from
        // conf_gerais.
        Empresa m;
        Carteiras crt;
        string s = "";
        double juros = 0;
        DataTable tmp = null;
        try
        {
            tErro.Text = "A g u a r d e . . .";            
            // Empresa is cleared before the server is read, so a failed read leaves no company
            // stored.
            if (db.ExecutarCMD("DELETE FROM Empresa;") == false)
            {
                tErro.Text = "Erro limpando empresa: " + db.resultado;
                return;
            }
            if (publico.remoto)
            {
                servidor = config.GetString("servremoto", ""); serv.servidor = config.GetString("servremoto", "");
                
            }
            else
            {
                servidor = config.GetString("servidor", ""); serv.servidor = config.GetString("servidor", "");
                
            }
            if (publico.apiready == false)
            {
                user = config.GetString("user", "");
                senha = config.GetString("senha", "");
                esquema = config.GetString("esquema", "");
                porta = config.GetLong("porta", 3306);
                cs = @"Server = " + servidor + "; Port = " + porta.ToString() + "; database = " + esquema + "; User Id = " + user + "; Password = " + senha + "; charset = utf8";
                await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); });
            }
            // filial 0 reads branch 1's data; any other value reads that branch.
            if (filial == 0)
            {
                qry = "SELECT f.Filial, f.RazaoSocial, f.NomeFantasia, f.CEP, f.Endereco, f.Numero, f.Complemento, f.Bairro, f.Cidade, f.UF, f.CNPJ, f.Telefones, c.LogoSalvo, f.CodCidade FROM filiais f LEFT JOIN controlenfe c ON f.Filial = c.Filial WHERE (f.Filial = 1);";
            }
            else
            {
                qry = "SELECT f.Filial, f.RazaoSocial, f.NomeFantasia, f.CEP, f.Endereco, f.Numero, f.Complemento, f.Bairro, f.Cidade, f.UF, f.CNPJ, f.Telefones, c.LogoSalvo, f.CodCidade FROM filiais f LEFT JOIN controlenfe c ON f.Filial = c.Filial WHERE (f.Filial = " + filial.ToString() + ");";
            }
            if (publico.apiready == false)
            {
                await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); });
            }
            if (publico.apiready == true)
            {
                s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                if (result == false) { tErro.Text = "Importar Empresa: Erro api..."; return; }
                if (publico.dados.erro.Trim() != "") { tErro.Text = "Importar Empresa: API: " + publico.dados.erro; return; }
                tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                if (tab == null)
                {
                    tErro.Text = "Importar Empresa: " + publico.erro;
                    
                    return;
                }
                GC.Collect();
            }
            // With no matching branch row the import stops, and the local Empresa stays empty.
            if (tab.Rows.Count < 1) { tErro.Text = "Não há empresa para importar..."; return; }
            juros = 0;
            // juros is only read in API mode; the direct path keeps it at 0.
            if (publico.apiready == true)
            {
                // Same rule as above: branch 0 maps to 1.
                qry = "SELECT JurosMensais FROM conf_gerais WHERE Filial = " + (filial == 0 ? 1 : filial).ToString() + ";";
                s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                if (result == true)
                {
                    if (publico.dados.erro.Trim() == "")
                    {
                        tmp = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                        if (tmp != null && tmp.Rows.Count > 0)
                        {
                            // A failed or empty reply leaves juros at 0 and the import goes on.
                            juros = double.Parse(tmp.Rows[0]["JurosMensais"].ToString());
                            tmp.Dispose();
                        }
                    }
                }
                GC.Collect();
            }
            for (int i = 0; i <= (tab.Rows.Count - 1); i++)
            {
                m = new Empresa();
                // Columns are read by position in the SELECT order, except CNPJ, LogoSalvo and
                // CodCidade, which are read by name.
                m.Id = Convert.ToInt32(tab.Rows[i][0].ToString());
                m.Nome = tab.Rows[i][1].ToString();
                m.Fantasia = tab.Rows[i][2].ToString();
                // When CEP comes back as a number, the format pads it to eight digits, so 1310100
                // becomes "01310100".
                m.CEP = string.Format("{0:00000000}", tab.Rows[i][3]);
                m.Logradouro = tab.Rows[i][4].ToString();
                m.Numero = tab.Rows[i][5].ToString();
                m.Complemento = tab.Rows[i][6].ToString();
                m.Bairro = tab.Rows[i][7].ToString();
                m.Cidade = tab.Rows[i][8].ToString();
                m.UF = tab.Rows[i][9].ToString();
                // Index 11 is Telefones; index 10 (CNPJ) is read by name on the next line.
                m.Fones = tab.Rows[i][11].ToString();
                m.CNPJ = tab.Rows[i]["CNPJ"].ToString();
                m.Logo = tab.Rows[i]["LogoSalvo"].ToString();
                // long.Parse throws when CodCidade is empty, which ends the import in the catch.
                m.codibge = long.Parse( tab.Rows[i]["CodCidade"].ToString());
                m.juros = juros;
                if (db.IncluirEmpresa(m) == false)
                {
                    tErro.Text = db.resultado;
                    
                    return;
                }
            }
            tab.Dispose();
            // Carteiras is emptied next; if the read below fails, it stays empty.
            qry = "DELETE FROM Carteiras;"; db.ExecutarCMD(qry);
                qry = "SELECT * FROM carteiras;";
                if (publico.apiready == false)
                {
                    await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); });
                }
                if (publico.apiready == true)
                {
                    s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    if (result == false) { tErro.Text = "Importar Carteiras: Erro api...";  return; }
                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Importar Carteiras: API: " + publico.dados.erro;  return; }
                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    if (tab == null)
                    {
                        tErro.Text = "Importar Carteiras: " + publico.erro;                        
                        return;
                    }
                    GC.Collect();
                }
                if (tab.Rows.Count > 0)
                {
                    for (int i = 0; i < tab.Rows.Count; i++)
                    {
                        crt = new Carteiras();
                        crt.Carteira = long.Parse(tab.Rows[i]["Carteira"].ToString());
                        crt.Descricao = tab.Rows[i]["Descricao"].ToString().Trim();
                        crt.Sigla = tab.Rows[i]["Sigla"].ToString().Trim();
                        // Insert results are not checked here; the final message is set either
                        // way.
                        db.IncluirCarteira(crt);
                    }
                }
            tErro.Text = "Dados importados...";
            tab.Dispose();
            GC.Collect();
        }
        catch (Exception f)
        {
            tErro.Text = "Importar Empresa: " + f.Message;
            
        }
    }
    //-------------------------------------------------------------------------------------------------
    //-------------------------------------------------------------------------------------------------
    private async Task ExportarClientes()
    {
        // Sends local client changes to the server in three steps: edited existing clients, new
        // clients and then obras. New clients get server codes and are re-keyed locally, along
        // with the sales and obras that point to them. A sale is only exported once its client is
        // no longer new, so this runs before the sale exports.
        long prx = 0;
        DataTable tb = null;
        string ecpf = "", enome = "", s = "";
        string m;
        Boolean cadastrar = false;
        string nt = "";
        List<Clientes> lcli;
        List<Obras> lobras;
        try
        {
            
            if (publico.remoto)
            {
                servidor = config.GetString("servremoto", ""); serv.servidor = config.GetString("servremoto", "");
            }
            else
            {
                servidor = config.GetString("servidor", ""); serv.servidor = config.GetString("servidor", "");
            }

            if (publico.apiready == false)
            {
                user = config.GetString("user", "");
                senha = config.GetString("senha", "");
                esquema = config.GetString("esquema", "");
                porta = config.GetLong("porta", 3306);

                cs = @"Server = " + servidor + "; Port = " + porta.ToString() + "; database = " + esquema + "; User Id = " + user + "; Password = " + senha + "; charset = utf8";

                await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); });
            }
            rota = config.GetLong("rota", 0);
            // Existing clients are pushed as UPDATEs keyed on their server code. A null list means
            // the local read failed.
            lcli = db.ListarClientesAntigos();
            if (lcli == null)
            {
                tErro.Text = db.resultado;
                publico.gravarelog("comunic", db.resultado, db.resultado);
                return;
            }

            // The direct path opens a new connection before the update loop.
            if (publico.apiready == false) { await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); }); }
            for (int i = 0; i < lcli.Count; i++)
            {
                try
                {
                    // Document and phone fields are reduced by publico.LimparNumeros, and text
                    // fields are capped by publico.LimitaTamanho: Nome, Fantasia, Logradouro and
                    // phones at 50, Bairro, Complemento and Cidade at 30, Numero at 10, UF at 2.
                    lcli[i].CNPJ = publico.LimparNumeros(lcli[i].CNPJ);
                    lcli[i].IE = publico.LimparNumeros(lcli[i].IE);
                    lcli[i].Fone1 = publico.LimparNumeros(lcli[i].Fone1);
                    lcli[i].Fone2 = publico.LimparNumeros(lcli[i].Fone2);
                    lcli[i].Nome = publico.LimitaTamanho(lcli[i].Nome, 50);
                    lcli[i].Fantasia = publico.LimitaTamanho(lcli[i].Fantasia, 50);
                    lcli[i].Logradouro = publico.LimitaTamanho(lcli[i].Logradouro, 50);
                    lcli[i].Numero = publico.LimitaTamanho(lcli[i].Numero, 10);
                    lcli[i].Bairro = publico.LimitaTamanho(lcli[i].Bairro, 30);
                    lcli[i].Complemento = publico.LimitaTamanho(lcli[i].Complemento, 30);
                    lcli[i].Cidade = publico.LimitaTamanho(lcli[i].Cidade, 30);
                    lcli[i].UF = publico.LimitaTamanho(lcli[i].UF, 2);
                    lcli[i].Fone1 = publico.LimitaTamanho(lcli[i].Fone1, 50);
                    lcli[i].Fone2 = publico.LimitaTamanho(lcli[i].Fone2, 50);
                    ecpf = lcli[i].CNPJ.Trim(); enome = lcli[i].Nome.Trim();
                    m = "UPDATE " + lcli[i].Nome.Trim();
                    // Every text value passes through Escapar, which doubles quotes and
                    // backslashes so it can sit inside the single-quoted SQL literals.
                    qry = @"UPDATE `clientes` ";
                    qry += "SET Nome =  '" + Escapar(lcli[i].Nome.Trim()) + "', CPFCNPJ = '" + Escapar(lcli[i].CNPJ.Trim()) + "',";
                    qry += "RGIEST = '" + Escapar(lcli[i].IE.Trim()) + "',Telefone1 = '" + Escapar(lcli[i].Fone1.Trim()) + "', Telefone2 = '" + Escapar(lcli[i].Fone2.Trim()) + "',";
                    qry += "CEP = " + lcli[i].CEP.ToString() + ", Endereco = '" + Escapar(lcli[i].Logradouro.Trim()) + "', ";
                    qry += "Numero = '" + Escapar(lcli[i].Numero.Trim()) + "', Complemento = '" + Escapar(lcli[i].Complemento.Trim()) + "',";
                    qry += "Bairro = '" + Escapar(lcli[i].Bairro.Trim()) + "', Cidade = '" + Escapar(lcli[i].Cidade.Trim()) + "', UF = '" + Escapar(lcli[i].UF.Trim()) + "', ";
                    qry += "EMail = '" + Escapar(lcli[i].EMail.Trim()) + "', ";
                    qry += "Fantasia = '" + Escapar(lcli[i].Fantasia.Trim()) + "', TipoPreco = '" + Escapar(lcli[i].Preco.Trim()) + "' WHERE (Cliente = " + lcli[i].Cliente.ToString() + ");";
                    if (publico.apiready == false) { await Task.Run(() => { cmd = new MySqlCommand(qry, con); cmd.ExecuteNonQuery(); cmd.Dispose(); }); }
                    if (publico.apiready == true)
                    {
                        s = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";                        
                        result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                        if (result == false) { tErro.Text = "Exportar Clientes(1): Erro api...";
                            publico.gravarelog("comunic", "Exportar Cliente api..", "Exportar Cliente api");
                            return;
                        }
                        if (publico.dados.erro.Trim() != "") { tErro.Text = "Exportar Clientes(1): API: " + publico.dados.erro;
                            publico.gravarelog("comunic", publico.dados.erro, publico.dados.erro);
                            return;
                        }
                        GC.Collect();
                    }
                    // The local flag is cleared only after the server accepted the update. API
                    // failures return earlier, and direct failures jump to the catch, so those
                    // clients are tried again next time.
                    qry = "UPDATE Clientes SET Novo = 0 WHERE (Cliente = " + lcli[i].Cliente.ToString() + ");";
                    db.ExecutarCMD(qry);
                }
                catch (Exception r)
                {
                    // A failure on one client is shown with its name, document and SQL text, and
                    // the loop moves on to the next client.
                    tErro.Text = "EXC: " + r.Message + " - " + enome + "/" + ecpf;
                    tErroCompl.Text = qry;
                    publico.gravarelog("comunic", r.Message, r.ToString());
                }
            }
            // The next client code is the server's highest Cliente plus one. For example, a MAX of
            // 5120 gives prx 5121.
            qry = "SELECT MAX(Cliente) FROM clientes;";
            if (publico.apiready == false)
            {
                await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); });
                await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); });
            }
            if (publico.apiready == true)
            {
                s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                if (result == false) { tErro.Text = "Importar Prx.Cliente: Erro api...";  return; }
                if (publico.dados.erro.Trim() != "") { tErro.Text = "Importar Prx.Cliente: API: " + publico.dados.erro;  return; }
                
                tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                if (tab == null)
                {
                    tErro.Text = "Importar Prx.Cliente: " + publico.erro;
                    
                    return;
                }
                GC.Collect();
            }
            if (tab.Rows.Count > 0)
            {
                try
                {
                    // On an empty clientes table MAX returns NULL, and Convert.ToInt32 throws on
                    // it. The catch then starts numbering at 1.
                    prx = Convert.ToInt32(tab.Rows[0].ItemArray[0]); prx++;
                }
                catch (Exception g)
                {
                    prx = 1;
                }
            }
            tab.Dispose();
            // New clients are those created on the device; each is matched by document first and
            // inserted only when no match is found.
            lcli = db.ListarClientesNovos();
            if (lcli == null)
            {
                tErro.Text = db.resultado;
                
                return;
            }
      
                if (publico.apiready == false) { await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); }); }
                for (int i = 0; i < lcli.Count; i++)
                {
                    lcli[i].CNPJ = publico.LimparNumeros(lcli[i].CNPJ);
                    lcli[i].IE = publico.LimparNumeros(lcli[i].IE);
                    lcli[i].Fone1 = publico.LimparNumeros(lcli[i].Fone1);
                    lcli[i].Fone2 = publico.LimparNumeros(lcli[i].Fone2);
                    lcli[i].Nome = publico.LimitaTamanho(lcli[i].Nome, 50);
                    lcli[i].Fantasia = publico.LimitaTamanho(lcli[i].Fantasia, 50);
                    lcli[i].Logradouro = publico.LimitaTamanho(lcli[i].Logradouro, 50);
                    lcli[i].Numero = publico.LimitaTamanho(lcli[i].Numero, 10);
                    lcli[i].Bairro = publico.LimitaTamanho(lcli[i].Bairro, 30);
                    lcli[i].Complemento = publico.LimitaTamanho(lcli[i].Complemento, 30);
                    lcli[i].Cidade = publico.LimitaTamanho(lcli[i].Cidade, 30);
                    lcli[i].UF = publico.LimitaTamanho(lcli[i].UF, 2);
                    lcli[i].Fone1 = publico.LimitaTamanho(lcli[i].Fone1, 50);
                    lcli[i].Fone2 = publico.LimitaTamanho(lcli[i].Fone2, 50);
                    ecpf = lcli[i].CNPJ.Trim(); enome = lcli[i].Nome.Trim();
                    m = "INSERT " + lcli[i].Nome.Trim();
                    cadastrar = true;
                    try
                    {
                        // Only a document longer than 9 characters is looked up, so clients with a
                        // short or empty document are always inserted as new.
                        if (ecpf.Trim() != "" && ecpf.Trim().Length > 9)
                        {
                            qry = "SELECT * FROM clientes WHERE (CPFCNPJ = '" + Escapar(ecpf.Trim()) + "');";
                            if (publico.apiready == false) { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tb = new DataTable(); dad.Fill(tb); dad.Dispose(); }); }
                            if (publico.apiready == true)
                            {
                                s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                                if (result == false) { tErro.Text = "Cliente Existe: Erro api...";
                                    publico.gravarelog("comunic", "Cliente existe api", "");
                                    return;
                                }
                                if (publico.dados.erro.Trim() != "") { tErro.Text = "Cliente Existe: API: " + publico.dados.erro;
                                    
                                    publico.gravarelog("comunic", "Cliente existe api " + publico.dados.erro, "");
                                    return;
                                }
                                tb = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                                if (tb == null)
                                {
                                    tErro.Text = "Cliente Existe: " + publico.erro;
                                    publico.gravarelog("comunic", "Cliente existe  " + publico.erro, "");
                                    return;
                                }
                                GC.Collect();
                            }
                            // The server already holds this document, so the local client is
                            // merged into the server's record instead of being inserted.
                            if (tb.Rows.Count > 0)
                            {
                                //alterar o código nas tabelas de vendas e não enviar como novo cliente...
                                Clientes o = db.LocalizarUmCliente(long.Parse(tb.Rows[0]["Cliente"].ToString()));
                                // When the server's code is not stored locally yet, the local
                                // record is copied under that code and marked not new.
                                if (o == null)
                                {
                                    o = db.LocalizarUmCliente(lcli[i].Cliente);
                                    o.Cliente = long.Parse(tb.Rows[0]["Cliente"].ToString());
                                    o.Novo = false;
                                    db.IncluirCliente(o);
                                }
                                //ATUALIZANDO AS VENDAS DOS NOVOS CLIENTES JÁ CADASTRADOS AGORA EXISTENTES COM OS CÓDIGOS ANTIGOS....
                                qry = "UPDATE Vendas SET Cliente = " + tb.Rows[0]["Cliente"].ToString() + " WHERE (Cliente = " + lcli[i].Cliente.ToString() + ");";
                                if (db.ExecutarCMD(qry) == false)
                                {
                                    tErro.Text = db.resultado;
                                    
                                }

                                qry = "DELETE FROM Clientes WHERE (Cliente = " + lcli[i].Cliente.ToString() + ");";
                                if (db.ExecutarCMD(qry) == false)
                                {
                                    tErro.Text = db.resultado;
                                    
                                }
                                // cadastrar false skips the insert below for this client.
                                cadastrar = false;
                            }
                            tb.Dispose();
                        }
                    }
                    catch (Exception f)
                    {
                        tErro.Text = "EXC: " + f.Message + " - " + enome + "/" + ecpf;
                        tErroCompl.Text = qry;
                        publico.gravarelog("comunic", f.Message, f.ToString());
                        continue;
                    }
                    if (cadastrar == true)
                    {
                        //CNPJ INEXISTENTE... CADASTRAR...
                        qry = @"INSERT INTO `clientes` (`Cliente`,`Nome`,`Tipo`,`CPFCNPJ`,`RGIEST`,`DDD`,`Telefone1`,`Telefone2`,`Telefone3`,`CEP`,`Endereco`,`Numero`,`Complemento`,`Bairro`,`Cidade`,`UF`,`Limite`,`Suspenso`,`Notas`,`EMail`,`SemImp`,`CodCidade`,`CodUF`,`Tabela`,`Rota`,`Fantasia`,`TipoPreco`,`DataCadastro`, `Obs`, `Forn`, `TaxaEntrega`) VALUES (";
                        // New clients are inserted with the next code prx. Tipo, limits, flags and
                        // codes are fixed values, and Rota comes from the preference.
                        qry += prx.ToString() + ", '" + Escapar(lcli[i].Nome.Trim()) + "','J','" + Escapar(lcli[i].CNPJ.Trim()) + "',";
                        qry += "'" + Escapar(lcli[i].IE.Trim()) + "',0,'" + Escapar(lcli[i].Fone1.Trim()) + "', '" + Escapar(lcli[i].Fone2.Trim()) + "',";
                        qry += "'', " + lcli[i].CEP.ToString() + ", '" + Escapar(lcli[i].Logradouro.Trim()) + "', ";
                        qry += "'" + Escapar(lcli[i].Numero.Trim()) + "','" + Escapar(lcli[i].Complemento.Trim()) + "',";
                        qry += "'" + Escapar(lcli[i].Bairro.Trim()) + "','" + Escapar(lcli[i].Cidade.Trim()) + "','" + Escapar(lcli[i].UF.Trim()) + "',0,0,'',";
                        qry += "'" + Escapar(lcli[i].EMail.Trim()) + "',0,0,0,0," + rota.ToString() + ",";
                        // DataCadastro is the server's current date, and Obs marks the row as
                        // created from the device.
                        qry += "'" + Escapar(lcli[i].Fantasia.Trim()) + "','" + Escapar(lcli[i].Preco.Trim()) + "',CURDATE(), 'CADASTRADO ANDROID', 0, 0);";
                        try
                        {
                            if (publico.apiready == false) { await Task.Run(() => { cmd = new MySqlCommand(qry, con); cmd.ExecuteNonQuery(); cmd.Dispose(); }); }
                            if (publico.apiready == true)
                            {
                                s = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                                if (result == false) { tErro.Text = "Exportar Clientes(2): Erro api...";
                                    publico.gravarelog("comunic", "Exportar Clientes 2 api", "");
                                    return;
                                }
                                if (publico.dados.erro.Trim() != "") { tErro.Text = "Exportar Clientes(2): API: " + publico.dados.erro;
                                    publico.gravarelog("comunic", "Exportar Clientes 2 api" + publico.dados.erro, "");
                                    return;
                                }
                                GC.Collect();
                            }
                        }
                        catch (Exception q)
                        {
                            // A failed insert records the name in nt and skips the local re-key.
                            // prx is not advanced, so the next client reuses the code.
                            nt = "Erro " + lcli[i].Nome.Trim() + "\n";
                            continue;
                        }

                        // With sovend, the new client is linked to this vendedor. INSERT IGNORE
                        // leaves an existing link alone, and failures in this step are swallowed.
                        if (sovend == true)
                        {
                            try
                            {
                                qry = "INSERT IGNORE INTO clientesporvendedor (Cliente, Vendedor) VALUES (" + prx.ToString() + ", " + vendedor.ToString() + ");";
                                if (publico.apiready == false) { await Task.Run(() => { cmd = new MySqlCommand(qry, con); cmd.ExecuteNonQuery(); cmd.Dispose(); }); }
                                if (publico.apiready == true)
                                {
                                    s = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                                    if (result == false) { tErro.Text = "Exportar Clientes(3): Erro api...";  return; }
                                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Exportar Clientes(3): API: " + publico.dados.erro;  return; }
                                    GC.Collect();
                                }
                            }
                            catch (Exception g)
                            {

                            }
                        }
                        // Local re-key: a copy of the client is inserted under the server code prx
                        // and marked not new. The client's sales and obras are moved to prx, and
                        // then the old row is deleted.
                        Clientes c = db.LocalizarUmCliente(lcli[i].Cliente);
                        c.Cliente = prx; c.Novo = false;
                        db.IncluirCliente(c);
                        qry = "UPDATE Vendas SET Cliente = " + prx.ToString() + " WHERE (Cliente = " + lcli[i].Cliente.ToString() + ");";
                        if (db.ExecutarCMD(qry) == false)
                        {
                            tErro.Text = "U Vendas: " + db.resultado;
                        
                            // A failed re-key of the sales stops the whole export, leaving this
                            // client in two local rows.
                            return;
                        }
                        qry = "UPDATE Obras SET Cliente = " + prx.ToString() + " WHERE (Cliente = " + lcli[i].Cliente.ToString() + ");";
                        if (db.ExecutarCMD(qry) == false)
                        {
                            tErro.Text = "U Obras: " + db.resultado;
                        
                            return;
                        }
                        qry = "DELETE FROM Clientes WHERE (Cliente = " + lcli[i].Cliente.ToString() + ");";
                        if (db.ExecutarCMD(qry) == false)
                        {
                            tErro.Text = "X Clientes: " + db.resultado;
                        
                        }
                        // prx advances only after a successful insert, so codes stay consecutive
                        // on the server.
                        prx++;
                    }
                    
                }
                // The count covers every new client listed, including ones merged or skipped.
                tErro.Text = lcli.Count.ToString() + " clientes exportados.";
                GC.Collect();
            
                try
                {
                    // Edited existing obras are sent as UPDATEs of clientescc by Id.
                    lobras = db.ListarObrasVelhas();
                    if (lobras != null && lobras.Count > 0)
                    {
                        if (publico.apiready == false) { await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); }); }
                        for (int i = 0; i < lobras.Count; i++)
                        {
                            // Null address parts become empty strings so that Trim below cannot
                            // throw.
                            if (lobras[i].endereco == null) { lobras[i].endereco = ""; }
                            if (lobras[i].numero == null) { lobras[i].numero = ""; }
                            if (lobras[i].complemento == null) { lobras[i].complemento = ""; }
                            if (lobras[i].bairro == null) { lobras[i].bairro = ""; }
                            if (lobras[i].cidade == null) { lobras[i].cidade = ""; }
                            if (lobras[i].uf == null) { lobras[i].uf = ""; }
                            if (lobras[i].contrato == null) { lobras[i].contrato = ""; }
                            if (lobras[i].pedido == null) { lobras[i].pedido = ""; }
                            // Obs is rebuilt in the same "<local>" XML layout that ImpCliClick
                            // parses back into the obra fields.
                            m = "<local><endereco>" + lobras[i].endereco.Trim() + "</endereco>";
                            m += "<numero>" + lobras[i].numero.Trim() + "</numero>";
                            m += "<complemento>" + lobras[i].complemento.Trim() + "</complemento>";
                            m += "<bairro>" + lobras[i].bairro.Trim() + "</bairro>";
                            m += "<cidade>" + lobras[i].cidade.Trim() + "</cidade>";
                            m += "<uf>" + lobras[i].uf.Trim() + "</uf>";
                            m += "<contrato>" + lobras[i].contrato.Trim() + "</contrato>";
                            m += "<pedido>" + lobras[i].pedido.Trim() + "</pedido></local>";
                            qry = "UPDATE clientescc SET Descricao = '" + Escapar(lobras[i].descricao.Trim()) + "', Obs = '" + Escapar(m.Trim()) + "' WHERE (Id = " + lobras[i].id.ToString() + ");";
                            try
                            {
                                if (publico.apiready == false) { await Task.Run(() => { cmd = new MySqlCommand(qry, con); cmd.ExecuteNonQuery(); cmd.Dispose(); }); }
                                if (publico.apiready == true)
                                {
                                    s = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                                    if (result == false) { tErro.Text = "Exportar Obras(1): Erro api...";  return; }
                                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Exportar Obras(1): API: " + publico.dados.erro;  return; }
                                    GC.Collect();
                                }
                            }
                            catch (Exception q)
                            {

                            }
                        }
                    }
                    //TRATANDO DAS NOVAS OBRAS....
                    lobras = db.ListarObrasNovas();
                    // New obras receive server Ids beginning at the highest clientescc Id plus
                    // one.
                    if (lobras != null && lobras.Count > 0)
                    {
                        // Sorting by Id in descending order and taking one row gives the current
                        // highest Id.
                        qry = "SELECT Id FROM clientescc ORDER BY Id DESC LIMIT 0,1;";

                        if (publico.apiready == false)
                        {
                            await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); });
                        }
                        if (publico.apiready == true)
                        {
                            s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                            result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                            if (result == false) { tErro.Text = "Cliente Existe: Erro api...";  return; }                            
                            if (publico.dados.erro.Trim() != "") { tErro.Text = "Cliente Existe: API: " + publico.dados.erro; return; }
                            tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                            if (tab == null)
                            {
                                tErro.Text = "Cliente Existe: " + publico.erro;
                                return;
                            }
                            GC.Collect();
                        }

                        if (tab.Rows.Count > 0)
                        {
                            try
                            {
                                // An unparsable Id falls back to 1 through the catch.
                                prx = long.Parse(tab.Rows[0]["Id"].ToString()); prx++;
                            }
                            catch (Exception g)
                            {
                                prx = 1;
                            }
                        }
                        tab.Dispose();
                        // The direct path opens a new connection before the insert loop.
                        if (publico.apiready == false) { await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); }); }
                        for (int i = 0; i < lobras.Count; i++)
                        {
                            if (lobras[i].endereco == null) { lobras[i].endereco = ""; }
                            if (lobras[i].numero == null) { lobras[i].numero = ""; }
                            if (lobras[i].complemento == null) { lobras[i].complemento = ""; }
                            if (lobras[i].bairro == null) { lobras[i].bairro = ""; }
                            if (lobras[i].cidade == null) { lobras[i].cidade = ""; }
                            if (lobras[i].uf == null) { lobras[i].uf = ""; }
                            if (lobras[i].contrato == null) { lobras[i].contrato = ""; }
                            if (lobras[i].pedido == null) { lobras[i].pedido = ""; }
                            m = "<local><endereco>" + lobras[i].endereco.Trim() + "</endereco>";
                            m += "<numero>" + lobras[i].numero.Trim() + "</numero>";
                            m += "<complemento>" + lobras[i].complemento.Trim() + "</complemento>";
                            m += "<bairro>" + lobras[i].bairro.Trim() + "</bairro>";
                            m += "<cidade>" + lobras[i].cidade.Trim() + "</cidade>";
                            m += "<uf>" + lobras[i].uf.Trim() + "</uf>";
                            m += "<contrato>" + lobras[i].contrato.Trim() + "</contrato>";
                            m += "<pedido>" + lobras[i].pedido.Trim() + "</pedido></local>";
                            // DataInicio is today and DataFim is one year later; an obra sent on
                            // 2024-03-10 would get DataFim 2025-03-10.
                            qry = "INSERT INTO clientescc (Id, Cliente, Descricao, DataInicio, DataFim, Obs, Ativo, Laves) VALUE (" + prx.ToString() + ", " + lobras[i].cliente.ToString() + ", '" + Escapar(lobras[i].descricao.Trim()) + "', '";
                            qry += DateTime.Now.ToString("yyyy-MM-dd") + "', '" + DateTime.Now.AddDays(365).ToString("yyyy-MM-dd") + "', '" + Escapar(m.Trim()) + "', True, 0);";
                            try
                            {
                                if (publico.apiready == false) { await Task.Run(() => { cmd = new MySqlCommand(qry, con); cmd.ExecuteNonQuery(); cmd.Dispose(); }); }
                                if (publico.apiready == true)
                                {
                                    s = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                                    if (result == false) { tErro.Text = "Exportar Obras(2): Erro api...";  return; }                                    
                                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Exportar Obras(2): API: " + publico.dados.erro; return; }
                                    GC.Collect();
                                }
                            }
                            catch (Exception g)
                            {
                                // A failed insert skips the local re-key for this obra.
                                continue;
                            }
                            //ATUALIZANDO AS NOVAS OBRAS COM OS CÓDIGOS CORRETOS...
                            qry = "UPDATE Vendas SET Obra = " + prx.ToString() + " WHERE (Obra = " + lobras[i].id.ToString() + ");";
                            // Sales that point at the temporary local obra Id are moved to prx
                            // first. Only if that succeeds is the obra copied under prx and the
                            // old row removed.
                            if (db.ExecutarCMD(qry) == false)
                            {
                                Toast.MakeText(this, "UO Vendas: " + db.resultado, ToastLength.Long).Show();                            
                                Toast.MakeText(this, "UO Vendas: " + db.resultado, ToastLength.Long).Show();                            
                            }
                            else
                            {
                                // The local obra is stored again under its server Id and marked
                                // not new.
                                Obras o = db.LocalizarUmaObra(lobras[i].id);
                                if (o != null) 
                                { 
                                    o.id = prx; 
                                    o.nova = false; 
                                    db.IncluirObra(o); 
                                }
                                qry = "DELETE FROM Obras WHERE (id = " + lobras[i].id.ToString() + ");";                            
                                if (db.ExecutarCMD(qry) == false)
                                {
                                    Toast.MakeText(this, "X Obras: " + db.resultado, ToastLength.Long).Show();                                
                                    Toast.MakeText(this, "X Obras: " + db.resultado, ToastLength.Long).Show();
                                }
                                qry = "DELETE FROM Obras WHERE (id = " + lobras[i].id.ToString() + ");";                            
                                if (db.ExecutarCMD(qry) == false)
                                {
                                    Toast.MakeText(this, "X Obras: " + db.resultado, ToastLength.Long).Show();                                
                                    Toast.MakeText(this, "X Obras: " + db.resultado, ToastLength.Long).Show();
                                }
                            }
                        }
                        tErro.Text = lobras.Count.ToString() + " obras exportadas.\n";
                    }
                }
                catch (Exception y5)
                {
                    // The obra step has its own catch, so failures here still let the connection
                    // be closed below.
                    tErro.Text = "Exportar Obras: " + y5.ToString() + "\n" + nt;
                    tErroCompl.Text = qry;
                }
                try
                {                   
                    // Close and Dispose each sit in an empty catch, because con may never have
                    // been created in API mode or may already be closed.
                    con.Close();
                }
                catch (Exception g) { }
                try
                {
                    con.Dispose();
                }
                catch (Exception g) { }
                GC.Collect();            
        }
        catch (Exception e)
        {
            // The outer catch shows the client being processed and the last SQL text.
            tErro.Text = "Exportar Clientes: " + e.ToString() + " - " + enome + "/" + ecpf;
            tErroCompl.Text = qry;
            
        }
    }
    //-------------------------------------------------------------------------------------------------
    private async Task ExportarVendas()
    {
        // Sends new local sales as orcamentos (quotes) with their items, unless exppedidos is set.
        // Each sale gets a number from the seller's band; a sale whose UID the server already
        // holds is only marked as sent locally.
        long prx = 0, baixo = 0, f;
        string op = "0";
        string uid = "";
        string s = "";

        string comandos = "";
        string m;
        Clientes c;
        Produtos p;
        try
        {
            // When exppedidos is set, sales go out as full orders through ExportarPedidos instead,
            // and nothing below runs.
            if (exppedidos == true)
            {
                await ExportarPedidos();
                return;
            }


            if (publico.remoto)
            {
                servidor = config.GetString("servremoto", ""); serv.servidor = config.GetString("servremoto", "");
                
            }
            else
            {
                servidor = config.GetString("servidor", ""); serv.servidor = config.GetString("servidor", "");
                
            }

            if (publico.apiready == false)
            {
                user = config.GetString("user", "");
                senha = config.GetString("senha", "");
                esquema = config.GetString("esquema", "");
                porta = config.GetLong("porta", 3306);

                cs = @"Server = " + servidor + "; Port = " + porta.ToString() + "; database = " + esquema + "; User Id = " + user + "; Password = " + senha + "; charset = utf8";

                await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); });
            }
            rota = config.GetLong("rota", 0);
            // These reloads overwrite the fields with default 1 instead of the 0 used in OnCreate,
            // so a missing preference yields branch and seller 1.
            filial = config.GetLong("filial", 1);
            vendedor = config.GetLong("vendedor", 1);
            op = "1";
            // Each seller owns a band of 100000000 numbers. For example, vendedor 12 gives baixo
            // 1200000000 and f 1299999999.
            baixo = vendedor * 100000000; f = (vendedor * 100000000) + 99999999;
            // Only the first (highest) of the two rows returned is used.
            qry = "SELECT Orcamento FROM orcamentos WHERE (Orcamento BETWEEN " + baixo.ToString() + " AND " + f.ToString() + ") ORDER BY Orcamento DESC LIMIT 0,2;";

            if (publico.apiready == false) { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); }
            if (publico.apiready == true)
            {
                s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                if (result == false) { tErro.Text = "Proximo Orçamento: Erro api...";  return; }                
                if (publico.dados.erro.Trim() != "") { tErro.Text = "Proximo Orçamento: API: " + publico.dados.erro;  return; }
                
                tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                if (tab == null)
                {
                    tErro.Text = "Proximo Orçamento: " + publico.erro;
                    return;
                }
                GC.Collect();
            }
            op = "2";
            // The next number is the highest in the band plus one; an empty band starts at baixo +
            // 1, for example 1200000001.
            if (tab.Rows.Count > 0)
            {
                try
                {
                    prx = Convert.ToInt64(tab.Rows[0].ItemArray[0]);
                    prx++;
                }
                catch (Exception e1)
                {
                    prx = baixo + 1;
                }
            }
            else
            {
                prx = baixo + 1;
            }
            tab.Dispose();

            op = "3";
            // A null list means the local read failed, so nothing is sent.
            List<Vendas> lven = db.ListarVendasNovas();            
            if (lven == null)
            {
                tErro.Text = db.resultado;                
                return;
            }
            
            op = "4";
            
                for (int i = 0; i <= (lven.Count - 1); i++)
                {
                    op = "5";
                    c = db.LocalizarUmCliente(lven[i].Cliente);
                    // Sales whose client is missing locally, or still new, are skipped until
                    // ExportarClientes has given the client a server code.
                    if (c != null)
                    {
                        if ( c.Novo == false)
                        {
                            // Dates on or before 01/01/2010 are replaced with the current time.
                            // That literal reads the same whichever day-month order the culture
                            // uses.
                            if (lven[i].Data <= DateTime.Parse("01/01/2010")) { lven[i].Data = DateTime.Now; }
                            // A sale without a UID gets a new GUID, saved on both the sale and its
                            // items before sending. A retry then finds the same UID on the server.
                            if (lven[i].uid == null || lven[i].uid == "")
                            {
                                lven[i].uid = Guid.NewGuid().ToString().Trim();
                                qry = "UPDATE Vendas SET uid = '" + lven[i].uid.Trim() + "' WHERE (IdVenda = " + lven[i].IdVenda.ToString() + ");";
                                db.ExecutarCMD(qry);
                                qry = "UPDATE VendasItens SET uid = '" + lven[i].uid.Trim() + "' WHERE (IdVenda = " + lven[i].IdVenda.ToString() + ");";
                                db.ExecutarCMD(qry);
                            }

                            uid = lven[i].uid.Trim();

                            op = "5a";
                            // Duplicate check: an orcamento carrying this UID means the sale was
                            // already sent.
                            qry = "SELECT * FROM orcamentos WHERE UID = '" + uid.Trim() + "';";
                            if (publico.apiready == false) { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); }
                            if (publico.apiready == true)
                            {
                                s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                                if (result == false) { tErro.Text = "Orçamento Existe: Erro api...";  return; }
                                if (publico.dados.erro.Trim() != "") { tErro.Text = "Orçamento Existe: API: " + publico.dados.erro; return; }

                                tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                                if (tab == null)
                                {
                                    tErro.Text = "Orçamento Existe: " + publico.erro;
                                    return;
                                }
                                GC.Collect();
                            }
                            // An already-sent sale is only flagged Troca locally; no number is
                            // used up for it.
                            if (tab.Rows.Count > 0)
                            {
                                qry = "UPDATE Vendas SET Troca = True WHERE (IdVenda = " + lven[i].IdVenda.ToString() + ");";
                                db.ExecutarCMD(qry);
                                tab.Dispose();
                            }
                            else
                            {

                                tab.Dispose();
                            // s holds the sale's own nota when present; otherwise it holds prx as
                            // ten digits, and it is then written into Observacoes.
                            if (lven[i].nota == null)
                            {
                                s = prx.ToString("0000000000");
                            }else if(lven[i].nota.Trim() == "")
                            {
                                s = prx.ToString("0000000000");
                            }
                            else
                            {
                                s = lven[i].nota.Trim();
                            }
                            op = "6";
                            qry = "INSERT INTO `orcamentos` (`Orcamento`,`Cliente`,`Data`,`Nota`,`ValorTotal`,`Desconto`,`Acrescimo`,`Observacoes`,`Filial`,`Realizado`,`VlrMercadoria`,`Vendedor`, `Avulso`, `Pedido`, `UID`, Auxiliar) VALUES (";
                            qry += prx.ToString() + ", " + lven[i].Cliente.ToString() + ", '" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", lven[i].Data) + "',";
                            // The Nota column is "AND" plus the offset inside the band as seven
                            // digits. For example, prx 1200000005 with baixo 1200000000 gives
                            // "AND0000005".
                            qry += "'AND" + String.Format("{0:0000000}", prx - baixo) + "', ";
                            // Money is formatted in pt-BR with two decimals, the thousands dots
                            // are removed and the decimal comma becomes a dot. For example, 1234.5
                            // becomes "1.234,50", then "1234,50", then "1234.50".
                            m = String.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", lven[i].VlrTotal); m = m.Replace(".", ""); m = m.Replace(",", ".");
                            qry += m + ", ";
                            m = String.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", lven[i].VlrDesconto); m = m.Replace(".", ""); m = m.Replace(",", ".");
                            qry += m + ", ";
                            m = String.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", lven[i].VlrFrete); m = m.Replace(".", ""); m = m.Replace(",", ".");
                            qry += m + ", ";
                            // Observacoes joins the payment form, the sale's Obs and s, each
                            // escaped, separated by "; ".
                            qry += "'Pagto: " + Escapar(lven[i].FormaPagto.Trim()) + "; " + Escapar(lven[i].Obs.Trim()) + "; " + Escapar(s) + "'," + filial.ToString() + ",'S',";
                            m = String.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", lven[i].VlrMerc); m = m.Replace(".", ""); m = m.Replace(",", ".");
                            qry += m + ", ";
                            qry += vendedor.ToString() + ", '', 0, '" + uid.Trim() + "', 0);";
                            // The header starts the batch used by the API path; each statement is
                            // followed by the "_#_" separator.
                            comandos = qry + "_#_";
                            // In direct mode the header and each item are executed one by one as
                            // they are built; in API mode nothing is sent until the whole batch is
                            // ready.
                            if (publico.apiready == false)
                            { await Task.Run(() => { cmd = new MySqlCommand(qry, con); cmd.ExecuteNonQuery(); cmd.Dispose(); }); }

                            List<VendasItens> lite = db.ListarItens(lven[i].IdVenda);
                            if (lite != null)
                            {
                                for (int x = 0; x <= lite.Count - 1; x++)
                                {
                                    op = "7-" + x.ToString();
                                    // The item description comes from the local product when
                                    // found, otherwise from the item itself.
                                    p = db.LocalizarUmProduto(lite[x].Produto);
                                    qry = @"INSERT INTO `orcamentositens` (`Orcamento`,`ItemNo`,`Produto`,`Qtde`,`VlrUnitario`,`VlrTotal`,`Vendedor`,`Descricao`,`Grade`, `Unidade`, `VlrOriginal`, `Situacao`, `DataSit`, `Responsavel`) VALUES (";
                                    qry += prx.ToString() + ", " + (x + 1).ToString() + ", " + lite[x].Produto.ToString() + ", ";
                                    m = String.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", lite[x].Qtde); m = m.Replace(".", ""); m = m.Replace(",", ".");
                                    qry += m + ", ";
                                    m = String.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", lite[x].Unitario); m = m.Replace(".", ""); m = m.Replace(",", ".");
                                    qry += m + ", ";
                                    m = String.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", lite[x].Total); m = m.Replace(".", ""); m = m.Replace(",", ".");
                                    qry += m + ", ";
                                    // m still holds the formatted item total when it is written as
                                    // VlrOriginal. Unit is always 'UN', and Situacao is 'A' with
                                    // today's date.
                                    qry += vendedor.ToString() + ", '" + Escapar((p != null ? p.Descricao : lite[x].Descricao).ToString()) + "', '" + Escapar(lite[x].Grade.ToString()) + "', 'UN'," + m + ", 'A', '" + DateTime.Now.ToString("yyyy-MM-dd") + "', 'Android');";
                                    comandos = comandos + qry + "_#_";
                                    if (publico.apiready == false)
                                    {
                                        await Task.Run(() => { cmd = new MySqlCommand(qry, con); cmd.ExecuteNonQuery(); cmd.Dispose(); });
                                    }
                                }
                            }
                            // In API mode the header and all items go out together as one
                            // TRANSACAO request.
                            if (publico.apiready == true)
                            {
                                s = "{ \"tipo\" : \"TRANSACAO\", \"comando\" : \"" + publico.TextoTo64(comandos) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                                if (result == false) { tErro.Text = "Gravar Orçamento " + prx.ToString() + ": Erro api...";
                        
                            return;
                                }
                                if (publico.dados.erro.Trim() != "") { tErro.Text = "Gravar Orçamento " + prx.ToString() + ": API: " + publico.dados.erro; return; }
                                GC.Collect();
                            }
                            op = "8";
                                // Troca marks the sale as sent. If that local update fails, the
                                // export stops before prx is reused.
                                qry = "UPDATE Vendas SET Troca = True WHERE (IdVenda = " + lven[i].IdVenda.ToString() + ");";
                                if (db.ExecutarCMD(qry) == false)
                                {
                                    tErro.Text = db.resultado;
                                    return;
                                }
                                // prx only advances for sales actually written.
                                prx++;
                            }
                        }
                    }
                }
                // The count covers every listed sale, including skipped and already-sent ones.
                tErro.Text = lven.Count.ToString() + " vendas exportadas.";                
                GC.Collect();
            
        }
        catch (Exception wcc)
        {
            // op records the last stage reached, so the message shows where the failure happened.
            tErro.Text = "Exportar Vendas: (" + op.Trim() + ") " + wcc.ToString();            
        }
    }
    //-------------------------------------------------------------------------------------------------
    private async Task ExportarPedidos()
    {
        // Sends new sales as full orders (vendas) and, for each one, builds a single batch: the
        // order, the obra link, the signature, the items, the stock movements and the financial
        // rows. The batch is committed as one transaction directly or through the API. Order,
        // receivable and stock-movement numbers are all taken from the seller's band and advanced
        // as they are used.
        int i = 0, f = 0, y = 0;
        long prx = 0, receber = 0, movto = 0 , baixo, teto, conta = 0;
        string comandos = "", uid = "";
        XmlDocument d = new XmlDocument(), a = new XmlDocument() ;
        List<VendasItens> v; Carteiras t; vendaassinada q; List<Pagamentos> w; Produtos p; DateTime data;
        double p_valor = 0;
        string t_sigla = "", t_bd = "";
        int parcelas = 1;
        string nt = "";
        string s = "";
        s = "";
        long carga;
        try
        {
            if (publico.remoto)
            {
                servidor = config.GetString("servremoto", ""); serv.servidor = config.GetString("servremoto", "");                
            }
            else
            {
                servidor = config.GetString("servidor", ""); serv.servidor = config.GetString("servidor", "");                
            }

            // The connection step has its own catch; a failure here ends the export before any
            // sale is read.
            try
            {
                if (publico.apiready == false)
                {
                    user = config.GetString("user", "");
                    senha = config.GetString("senha", "");
                    esquema = config.GetString("esquema", "");
                    porta = config.GetLong("porta", 3306);

                    cs = @"Server = " + servidor + "; Port = " + porta.ToString() + "; database = " + esquema + "; User Id = " + user + "; Password = " + senha + "; charset = utf8";
                    await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); });
                }

            }
            catch (Exception y6)
            {
                Toast.MakeText(this, "Exportar vendas (0): " + y6.Message, ToastLength.Long).Show();                
                Toast.MakeText(this, "Exportar vendas (0): " + y6.Message, ToastLength.Long).Show();
                return;
            }
            // This local filial shadows the field and defaults to 0; it is written into every row
            // built below.
            long filial;
            List<Vendas> lven;
            try
            {
                rota = config.GetLong("rota", 0);
                filial = config.GetLong("filial", 0);
                vendedor = config.GetLong("vendedor", 0);
                lven = db.ListarVendasNovas();
                if (lven == null)
                {
                    tErro.Text = db.resultado;
                    return;
                }

            }
            catch (Exception y6)
            {
                Toast.MakeText(this, "Exportar vendas (1): " + y6.Message, ToastLength.Long).Show();                
                Toast.MakeText(this, "Exportar vendas (1): " + y6.Message, ToastLength.Long).Show();
                return;
            }
            //0 - Verificando se a conta de lançamentos existe...
            try
            {
                // Finds the server account named VENDAS ANDROID; its Conta value goes into the
                // Alocacao column of every movtocaixa row.
                qry = "SELECT * FROM contas WHERE (Descricao = 'VENDAS ANDROID');";
                if (publico.apiready == false)
                {
                    await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); });
                }
                if (publico.apiready == true)
                {
                    s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    if (result == false) { tErro.Text = "Ler Conta: Erro api...";  return; }
                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Ler Conta: API: " + publico.dados.erro;  return; }
                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    if (tab == null)
                    {
                        tErro.Text = "Ler Conta: " + publico.erro;
                        return;
                    }
                    GC.Collect();
                }
                if (tab.Rows.Count < 1)
                {
                    tab.Dispose();
                    // When the account is missing it is inserted and then read back, so conta
                    // holds the value the server stored rather than the 0 sent.
                    qry = "INSERT INTO contas (Conta, Descricao, Detalhes) VALUES (0, 'VENDAS ANDROID','');";
                    if (publico.apiready == false) { await Task.Run(() => { cmd = new MySqlCommand(qry, con); cmd.ExecuteNonQuery(); cmd.Dispose(); }); }
                    if (publico.apiready == true)
                    {
                        s = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                        result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                        if (result == false) { tErro.Text = "Incluir Conta: Erro api...";  return; }
                        if (publico.dados.erro.Trim() != "") { tErro.Text = "Incluir Conta: API: " + publico.dados.erro;  return; }
                        GC.Collect();
                    }
                    qry = "SELECT * FROM contas WHERE (Descricao = 'VENDAS ANDROID');";
                    if (publico.apiready == false) { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); }
                    if (publico.apiready == true) 
                    { 
                        s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                        result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                        if (result == false) { tErro.Text = "Ler Conta: Erro api...";  return; }
                        if (publico.dados.erro.Trim() != "") { tErro.Text = "Ler Conta(1): API: " + publico.dados.erro;  return; }
                        tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                        if (tab == null)
                        {
                            tErro.Text = "Ler Conta(1): " + publico.erro;
                            return;
                        }
                        GC.Collect();
                    }
                    // If the account still cannot be read, the export stops before any sale is
                    // sent.
                    if (tab.Rows.Count < 1) { Toast.MakeText(this, "Não há conta para receber os lançamentos...", ToastLength.Long).Show();                        Toast.MakeText(this, "Não há conta para receber os lançamentos...", ToastLength.Long).Show(); return; }
                }
                conta = long.Parse(tab.Rows[0]["Conta"].ToString()); tab.Dispose();

            }
            catch (Exception y6)
            {
                Toast.MakeText(this, "Exportar vendas (2): " + y6.Message, ToastLength.Long).Show();                
                Toast.MakeText(this, "Exportar vendas (2): " + y6.Message, ToastLength.Long).Show();
                return;
            }

            //1 - Procurando a carga aberta do vendedor...
            try
            {
                // The seller's newest open load, if any, routes the stock movements through
                // carregamento tables.
                qry = "SELECT Id, UID FROM carregamento WHERE ((Vendedor = " + vendedor.ToString() + ") AND (Acertado = False)) ORDER BY Id DESC;";
                if (publico.apiready == false) 
                { 
                    await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); 
                }
                if (publico.apiready == true)
                {
                    // tab is reset so that a failed API reply leaves carga at 0 instead of reading
                    // a stale table.
                    tab = null;
                    s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    if (result == true)
                    {

                        if (publico.dados.erro.Trim() != "")
                        { tErro.Text = "Ler Carga: API: " + publico.dados.erro;  return; }
                        tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                                                GC.Collect();
                    }
                }
                carga = 0;
                if (tab != null)
                {
                    if (tab.Rows.Count > 0) { carga = long.Parse(tab.Rows[0][0].ToString()); uid = tab.Rows[0][1].ToString().Trim(); }
                    tab.Dispose();
                } 
            }
            catch (Exception y6)
            {
                Toast.MakeText(this, "Procurar Carga (2): " + y6.Message, ToastLength.Long).Show();                
                Toast.MakeText(this, "Procurar Carga (2): " + y6.Message, ToastLength.Long).Show();
                return;
            }

            //1.1 - Procurando o próximo pedido...
            try
            {
                // vendas.Controle, areceber.Controle and movtoprodutos.CodMovimento share the same
                // seller band. For example, vendedor 3 gives baixo 300000000 and teto 399999999
                // for all three.
                baixo = vendedor * 100000000; teto = (vendedor * 100000000) + 99999999;
                qry = "SELECT Controle FROM vendas WHERE (Controle BETWEEN " + baixo.ToString() + " AND " + teto.ToString() + ") ORDER BY Controle DESC LIMIT 0,2;";
                if (publico.apiready == false) { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); }
                if (publico.apiready == true)
                {
                    s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    if (result == false) { tErro.Text = "Ler Prx.Venda: Erro api...";  return; }                    
                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Ler Prx.Venda: API: " + publico.dados.erro;  return; }
                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    if (tab == null)
                    {
                        tErro.Text = "Ler Prx.Venda: " + publico.erro;
                        return;
                    }
                    GC.Collect();
                }
                if (tab.Rows.Count > 0)
                {
                    try
                    {
                        // prx is the highest order in the band plus one, or baixo + 1 when the
                        // band is empty or unreadable.
                        prx = long.Parse(tab.Rows[0].ItemArray[0].ToString());
                        prx++;
                    }
                    catch (Exception c)
                    {
                        prx = baixo + 1;
                    }
                }
                else { prx = baixo + 1; }
                tab.Dispose();

            }
            catch (Exception y6)
            {
                Toast.MakeText(this, "Exportar vendas (3): " + y6.Message, ToastLength.Long).Show();                
                Toast.MakeText(this, "Exportar vendas (3): " + y6.Message, ToastLength.Long).Show();
                return;
            }

            try
            {
                //1.1.1 - Procurando a próxima conta a receber...
                qry = "SELECT Controle FROM areceber WHERE (Controle BETWEEN " + baixo.ToString() + " AND " + teto.ToString() + ") ORDER BY Controle DESC LIMIT 0,2;";
                // receber gets the next free receivable number in the same band; it advances by
                // one for each receivable row built.
                if (publico.apiready == false) { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); }
                if (publico.apiready == true)
                {
                    s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    if (result == false) { tErro.Text = "Ler Prx.Conta: Erro api...";  return; }                    
                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Ler Prx.Conta: API: " + publico.dados.erro;  return; }
                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    if (tab == null)
                    {
                        tErro.Text = "Ler Prx.Conta: " + publico.erro;
                        return;
                    }
                    GC.Collect();
                }
                if (tab.Rows.Count > 0)
                {
                    try
                    {
                        receber = long.Parse(tab.Rows[0].ItemArray[0].ToString());
                        receber++;
                    }
                    catch (Exception c)
                    {
                        receber = baixo + 1;
                    }
                }
                else { receber = baixo + 1; }
                tab.Dispose();

            }
            catch (Exception y6)
            {
                Toast.MakeText(this, "Exportar vendas (4): " + y6.Message, ToastLength.Long).Show();                
                Toast.MakeText(this, "Exportar vendas (4): " + y6.Message, ToastLength.Long).Show();
                return;
            }

            try
            {
                //1.1.2 - Procurando o próximo movimento de estoque...
                qry = "SELECT CodMovimento FROM movtoprodutos WHERE (CodMovimento BETWEEN " + baixo.ToString() + " AND " + teto.ToString() + ") ORDER BY CodMovimento DESC LIMIT 0,2;";
                // movto gets the next free stock-movement number; it advances by one for each
                // movtoprodutos row built.
                if (publico.apiready == false) { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); }
                if (publico.apiready == true)
                {
                    s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    if (result == false) { tErro.Text = "Ler Prx.Movto: Erro api...";  return; }                    
                    if (publico.dados.erro.Trim() != "") {tErro.Text = "Ler Prx.Movto: API: " + publico.dados.erro; return; }
                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    if (tab == null)
                    {
                        tErro.Text = "Ler Prx.Movto: " + publico.erro;
                        return;
                    }
                    GC.Collect();
                }
                if (tab.Rows.Count > 0)
                {
                    try
                    {
                        movto = long.Parse(tab.Rows[0].ItemArray[0].ToString());
                        movto++;
                    }
                    catch (Exception c)
                    {
                        movto = baixo + 1;
                    }
                }
                else { movto = baixo + 1; }
                tab.Dispose();

            }
            catch (Exception y6)
            {
                Toast.MakeText(this, "Exportar vendas (5): " + y6.Message, ToastLength.Long).Show();                
                Toast.MakeText(this, "Exportar vendas (5): " + y6.Message, ToastLength.Long).Show();
                return;
            }

            //1.2 - Enviando cada venda ainda não transmitida...
            
            
                i = 0;
                // Each pass builds one sale's batch in comandos. Skipped sales use continue before
                // prx++, so prx only advances for committed sales.
                for (; i <= (lven.Count - 1); i++)
                {
                    try
                    {
                        comandos = "";
                        // A UID is created and saved locally on first send, so a repeated export
                        // can detect the sale on the server.
                        if (lven[i].uid == null || lven[i].uid == "")
                        {
                            lven[i].uid = Guid.NewGuid().ToString().Trim();
                            qry = "UPDATE Vendas SET uid = '" + lven[i].uid.Trim() + "' WHERE (IdVenda = " + lven[i].IdVenda.ToString() + ");";
                            db.ExecutarCMD(qry);
                            qry = "UPDATE VendasItens SET uid = '" + lven[i].uid.Trim() + "' WHERE (IdVenda = " + lven[i].IdVenda.ToString() + ");";
                            db.ExecutarCMD(qry);
                        }

                        uid = lven[i].uid.Trim();
                        // parcelas goes into NoParcelas: 999 when naofinan is true, 1 otherwise.
                        if (naofinan == true) { parcelas = 999; } else { parcelas = 1; }
                        if (lven[i].Data <= DateTime.Parse("01/01/2010")) { lven[i].Data = DateTime.Now; }
                        // Sales of clients still marked new are listed in nt and left pending. A
                        // missing local client throws and is handled by the catch below.
                        Clientes c = db.LocalizarUmCliente(lven[i].Cliente);
                        if (c.Novo == true) { nt += "Não Transmitido " + lven[i].IdVenda.ToString() + "\n"; continue; }
                        // Duplicate check by UID on the server's vendas.
                        qry = "SELECT * FROM vendas WHERE (UID = '" + uid + "');";
                        if (publico.apiready == false)
                        { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); }
                        if (publico.apiready == true)
                        {
                            s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                            result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                            if (result == false) { tErro.Text = "Venda Existe: Erro api...";  return; }
                            if (publico.dados.erro.Trim() != "") { tErro.Text = "Venda Existe: API: " + publico.dados.erro; return; }

                            tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                            if (tab == null)
                            {
                                tErro.Text = "Venda Existe: " + publico.erro;
                                return;
                            }
                            GC.Collect();
                        }
                        if (tab.Rows.Count > 0)
                        {
                            // An already-sent sale is marked Troca locally, and registro takes the
                            // Controle the server gave it.
                            qry = "UPDATE Vendas SET Troca = True, registro = " + tab.Rows[0]["Controle"].ToString() + " WHERE (IdVenda = " + lven[i].IdVenda.ToString() + ");";
                            db.ExecutarCMD(qry);
                            tab.Dispose();
                            continue;
                        }


                        tab.Dispose();
                        //2 - Montando o insert da venda...
                        comandos = "";
                        // s becomes the sale's nota, or prx as ten digits, and is written to the
                        // Nota column.
                        if (lven[i].nota == null) { s = prx.ToString("0000000000"); }
                        else if (lven[i].nota.Trim() == "") { s = prx.ToString("0000000000"); }
                        else { s = lven[i].nota.Trim(); }
                        // ValorTotal is the gross amount (VlrTotal + VlrDesconto), Acrescimo takes
                        // the freight, and VlrMercadoria the net total. For example, VlrTotal 90
                        // with a discount of 10 writes ValorTotal 100.00 and Desconto 10.00.
                        // Replace turns a culture decimal comma into a dot.
                        qry = "INSERT INTO vendas (Controle, Cliente, Data, Nota, ValorTotal, Desconto, Acrescimo, FormaPagto, DadosPagto, NoParcelas, Filial, VlrMercadoria, Obs, Frete, Acessorias, Vendedor, Separador, Entrega, UID) VALUES (";
                        qry += prx.ToString() + ", " + lven[i].Cliente.ToString() + ", '" + lven[i].Data.ToString("yyyy-MM-dd") + "', '" + Escapar(s) + "', " + ((lven[i].VlrTotal + lven[i].VlrDesconto).ToString("0.00")).Replace(",", ".") + ", " + lven[i].VlrDesconto.ToString("0.00").Replace(",", ".") + ", " + lven[i].VlrFrete.ToString("0.00").Replace(",", ".") + ", 'VER DET.', '" + Escapar(lven[i].FormaPagto.Trim()) + "', " + parcelas.ToString() + ", ";
                        qry += filial.ToString() + ", " + lven[i].VlrTotal.ToString("0.00").Replace(",", ".") + ", 'ANDROID - " + Escapar(lven[i].Obs.Trim()) + "', 0, 0, " + vendedor.ToString() + ", 0, '1991-01-01', '" + uid + "');";
                        comandos = comandos + qry + "_#_";
                        // A sale tied to an obra also gets a cliccpedidos row linking the obra to
                        // the order number prx.
                        if (lven[i].Obra != 0)
                        {
                            //2.1 - Ligando o pedido à obra...
                            qry = "INSERT INTO cliccpedidos (ClienteCC, Pedido, Data, Faturado, DataFat, NossoNo) VALUES (" + lven[i].Obra.ToString() + ", " + prx.ToString() + ", '" + lven[i].Data.ToString("yyyy-MM-dd") + "', 0, NULL, '');";
                            comandos = comandos + qry + "_#_";
                        }

                        try
                        {
                            //2.2 - Assinatura...
                            q = db.LerAssinatura(lven[i].IdVenda);


                            // A stored signature is added to the batch. Errors while reading it
                            // are ignored, and the sale goes out without it.
                            if (q != null)
                            {
                                qry = "INSERT INTO vendasassinatura (Controle, Assinatura) VALUES (" + prx.ToString() + ", '" + Escapar(q.Assinatura) + "');";
                                comandos = comandos + qry + "_#_";
                            }
                            q = null;
                        }
                        catch (Exception e1)
                        {

                        }
                        //3 - Itens da venda e baixa de estoque...

                        v = db.ListarItens(lven[i].IdVenda);
                        if (v != null)
                        {
                        
                            for (f = 0; f < v.Count; f++)
                            {
                                p = db.LocalizarUmProduto(v[f].Produto);
                                // An item whose product is missing locally is costed at 0.
                                if (p == null) { p = new Produtos(); p.Custo = 0; }
                                try
                                {
                                    
                                    // A factor of 0 is treated as 1. Stock quantities below use
                                    // Qtde × fator, so 2 units of a factor-12 item move 24.000.
                                    if (v[f].fator == 0) { v[f].fator = 1; }
                                }
                                catch (Exception)
                                {
                                    v[f].fator = 1;
                                }

                                qry = "INSERT INTO vendasitens (Controle, ItemNo, Produto, Qtde, VlrUnitario, VlrTotal, Desconto, Cancelado, Custo, Vendedor, Grade, Descricao, Pedir, UID) VALUES (";
                                // Quantities use three decimals, unit prices and costs four, and
                                // totals two, each with a dot as the decimal mark.
                                qry += prx.ToString() + ", " + (f + 1).ToString() + ", " + v[f].Produto.ToString() + ", " + v[f].Qtde.ToString("0.000").Replace(",", ".");
                                qry += ", " + v[f].Unitario.ToString("0.0000").Replace(",", ".") + ", " + v[f].Total.ToString("0.00").Replace(",", ".");
                                qry += ", 0, 0, " + p.Custo.ToString("0.0000").Replace(",", ".") + ", " + vendedor.ToString() + ", '" + Escapar(v[f].Grade.Trim()) + "', '" + Escapar(p.Descricao.Trim()) + "', 0, '" + uid + "');";
                                comandos = comandos + qry + "_#_";
                                // Stock rows are written only when naofinan is false.
                                if (naofinan == false)
                                {
                                    if (carga != 0)
                                    {
                                        // With an open load the item goes into
                                        // carregamento_vendas. The load's saldo for that product
                                        // is reduced, and a movement is logged with Historico
                                        // CARREGAMENTO.
                                        qry = "INSERT INTO carregamento_vendas SELECT 0 AS Id, " + carga.ToString() + " AS Carregamento, " + v[f].Produto.ToString() + " AS Produto, " + (v[f].Qtde * v[f].fator).ToString("0.000").Replace(",", ".") + " AS Qtde, " + v[f].Unitario.ToString("0.0000").Replace(",", ".") + " AS Unitario, " + v[f].Total.ToString("0.00").Replace(",", ".") + " AS Valor, '" + lven[i].Data.ToString("yyyy-MM-dd") + "' AS Data, " + prx.ToString() + " AS Pedido;";
                                        comandos = comandos + qry + "_#_";
                                        qry = "UPDATE carregamento_saldo SET Saldo = Saldo - " + (v[f].Qtde * v[f].fator).ToString("0.000").Replace(",", ".") + ", Valor = Valor - " + v[f].Total.ToString("0.00").Replace(",", ".") + "WHERE ((Carregamento = " + carga.ToString() + ") AND (Produto = " + v[f].Produto.ToString() + "));";
                                        comandos = comandos + qry + "_#_";
                                        qry = "INSERT INTO movtoprodutos (CodMovimento, CodProduto, Grade, Data, QtdeEntrada, VlrEntrada, QtdeSaida, VlrSaida, Operacao, Ponto, CadastroPor, Filial, Lote, UID, Historico) VALUES (" + movto.ToString() + ", " + v[f].Produto.ToString() + ", '" + Escapar(v[f].Grade.Trim()) + "', '" + lven[i].Data.ToString("yyyy-MM-dd") + "', 0, 0, " + (v[f].Qtde * v[f].fator).ToString("0.000").Replace(",", ".") + ", " + ((v[f].Qtde * v[f].fator) * p.Custo).ToString("0.00").Replace(",", ".") + ", 'VENDA', 'PDV', " + prx.ToString() + ", " + filial.ToString() + ", 0, '" + uid + "','CARREGAMENTO');";
                                        comandos = comandos + qry + "_#_"; movto++;
                                    }
                                    // Without a load, the movement is logged and both
                                    // produtos.Estoque and the branch's estoques row are reduced.
                                    if (carga == 0)
                                    {
                                        qry = "INSERT INTO movtoprodutos (CodMovimento, CodProduto, Grade, Data, QtdeEntrada, VlrEntrada, QtdeSaida, VlrSaida, Operacao, Ponto, CadastroPor, Filial, Lote, UID) VALUES (" + movto.ToString() + ", " + v[f].Produto.ToString() + ", '" + Escapar(v[f].Grade.Trim()) + "', '" + lven[i].Data.ToString("yyyy-MM-dd") + "', 0, 0, " + (v[f].Qtde * v[f].fator).ToString("0.000").Replace(",", ".") + ", " + ((v[f].Qtde * v[f].fator) * p.Custo).ToString("0.00").Replace(",", ".") + ", 'VENDAS', 'PDV', " + prx.ToString() + ", " + filial.ToString() + ", 0, '" + uid + "');";
                                        comandos = comandos + qry + "_#_";
                                        movto++;
                                        qry = "UPDATE produtos SET Estoque = Estoque - " + (v[f].Qtde * v[f].fator).ToString("0.000").Replace(",", ".") + " WHERE (CodProduto = " + v[f].Produto.ToString() + ");";
                                        comandos = comandos + qry + "_#_";
                                        qry = "UPDATE estoques SET Qtde = Qtde - " + (v[f].Qtde * v[f].fator).ToString("0.000").Replace(",", ".") + " WHERE ((Produto = " + v[f].Produto.ToString() + ") AND (Filial = " + filial.ToString() + "));";
                                        comandos = comandos + qry + "_#_";
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e8)
                    {
                        // A failure while building the sale is written to the local log with the
                        // last SQL text and stack trace, and the sale is left unsent.
                        string jm = "Exportar vendas (6): " + e8.ToString() + "\n" + qry + "\n" + e8.StackTrace;
                        elog l = new elog();
                        l.mensagem = jm;
                        l.hora = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                        
                        l.modulo = "COMUNIC";
                        l.id = 0;
                        l.detalhes = "";
                        db.IncluirLog(l);
                        l = null;
                        
                        Toast.MakeText(this, jm, ToastLength.Long).Show();                        
                        Toast.MakeText(this, jm, ToastLength.Long).Show();
                        continue;
                    }

                    //4 - Contas a receber, recebimentos e caixa...

                    try
                    {
                        // Payments of the sale add receivable, receipt and cash rows, unless
                        // naofinan is set.
                        w = db.ListarPagamentos(lven[i].IdVenda);
                        if (w != null && naofinan == false)
                        {
                            for (f = 0; f < w.Count; f++)
                            {

                                t = db.LocalizarUmaCarteira(w[f].carteira);
                                // The payment carteira's Sigla is mapped to two movement codes,
                                // one for each cash row written below.
                                t_sigla = TipoMovS(t.Sigla); t_bd = TipoMovX(t.Sigla);
                                // Zero-value payments add nothing.
                                if (w[f].valor != 0)
                                {
                                    // A payment with no installment text is recorded as settled at
                                    // once: one areceber with Condicao 'P', Pago equal to Valor
                                    // and due and paid on the sale date, plus its recebimentos
                                    // row.
                                    if (w[f].parcelas.Trim() == "")
                                    {
                                        qry = "INSERT INTO areceber (Controle, Cliente, Origem, Documento, Emissao, Vencto, Valor, Pago, Juros, Desconto, Condicao, Carteira, Gerado, Filial, Obs, DtaPagto, UID, VlrOriginal, CrtRecebido, Vendedor) VALUES (" + receber.ToString() + ", " + lven[i].Cliente.ToString() + ", 'PDV', '" + prx.ToString("00000000") + "', '" + lven[i].Data.ToString("yyyy-MM-dd") + "', '" + lven[i].Data.ToString("yyyy-MM-dd") + "', " + w[f].valor.ToString("0.00").Replace(",", ".") + ", " + w[f].valor.ToString("0.00").Replace(",", ".") + ", 0, 0, 'P', " + w[f].carteira.ToString() + ", " + prx.ToString() + ", " + filial.ToString() + ", 'ANDROID - " + Escapar(lven[i].Obs.Trim()) + "', '" + lven[i].Data.ToString("yyyy-MM-dd") + "', '" + uid + "', " + w[f].valor.ToString("0.00").Replace(",", ".") + ", 0, " + vendedor.ToString() + ");";
                                        comandos = comandos + qry + "_#_";
                                        qry = "INSERT INTO recebimentos (Sequencia, Conta, Data, Valor, Desconto, Juros, Filial, Obs, UID, Carteira) VALUES (0, " + receber.ToString() + ", '" + lven[i].Data.ToString("yyyy-MM-dd") + "', " + w[f].valor.ToString("0.00").Replace(",", ".") + ", 0, 0, " + filial.ToString() + ", 'FEITO PELO ANDROID', '" + uid + "', " + w[f].carteira.ToString() + ");";
                                        comandos = comandos + qry + "_#_";
                                        receber++;
                                    }
                                    else
                                    {
                                        // Installment text is XML with a "par" element per
                                        // installment, each holding vencto and valor. Two
                                        // installments yield two open ('A') receivables, numbered
                                        // receber and receber + 1.
                                        d.LoadXml(w[f].parcelas); for (y = 0; y < d.GetElementsByTagName("par").Count; y++)
                                        {
                                            a.LoadXml(d.GetElementsByTagName("par").Item(y).OuterXml);
                                            // vencto must be in dd/MM/yyyy; anything else throws,
                                            // and the catch leaves the sale unsent.
                                            data = DateTime.ParseExact(a.GetElementsByTagName("vencto").Item(0).InnerText.Trim(), "dd/MM/yyyy", CultureInfo.CurrentCulture);
                                            p_valor = double.Parse(a.GetElementsByTagName("valor").Item(0).InnerText.Trim());
                                            qry = "INSERT INTO areceber (Controle, Cliente, Origem, Documento, Emissao, Vencto, Valor, Pago, Juros, Desconto, Condicao, Carteira, Gerado, Filial, Obs, DtaPagto, UID, VlrOriginal, CrtRecebido, Vendedor) VALUES (" + receber.ToString() + ", " + lven[i].Cliente.ToString() + ", 'PDV', '" + prx.ToString("00000000") + "', '" + lven[i].Data.ToString("yyyy-MM-dd") + "', '" + data.ToString("yyyy-MM-dd") + "', " + p_valor.ToString("0.00").Replace(",", ".") + ", 0, 0, 0, 'A', " + w[f].carteira.ToString() + ", " + prx.ToString() + ", " + filial.ToString() + ", 'ANDROID - " + Escapar(lven[i].Obs.Trim()) + "', NULL, '" + uid + "', " + p_valor.ToString("0.00").Replace(",", ".") + ", 0, " + vendedor.ToString() + ");";
                                            comandos = comandos + qry + "_#_";
                                            receber++;
                                        }
                                    }
                                    // Each payment writes two movtocaixa rows with the same
                                    // amount, one under each mapped code. Both refer to the order
                                    // number and the VENDAS ANDROID account.
                                    qry = "INSERT INTO movtocaixa (Controle, Data, Historico, Entrada, Saida, Movto, Conta, Hora, Terminal, Filial, Alocacao, Pedido, UID, CCusto) VALUES (0, '" + lven[i].Data.ToString("yyyy-MM-dd") + "', 'Ped. " + prx.ToString() + " ANDROID - " + Escapar(t.Descricao.Trim()) + "', " + w[f].valor.ToString("0.00").Replace(",", ".") + ", 0, '" + t_sigla + "', " + prx.ToString() + ", '" + DateTime.Now.ToString("HH:mm") + "', " + vendedor.ToString() + ", " + filial.ToString() + ", " + conta.ToString() + ", " + prx.ToString() + ", '" + uid + "', 0);";
                                    comandos = comandos + qry + "_#_";
                                    qry = "INSERT INTO movtocaixa (Controle, Data, Historico, Entrada, Saida, Movto, Conta, Hora, Terminal, Filial, Alocacao, Pedido, UID, CCusto) VALUES (0, '" + lven[i].Data.ToString("yyyy-MM-dd") + "', 'Ped. " + prx.ToString() + " ANDROID - " + Escapar(t.Descricao.Trim()) + "', " + w[f].valor.ToString("0.00").Replace(",", ".") + ", 0, '" + t_bd + "', " + prx.ToString() + ", '" + DateTime.Now.ToString("HH:mm") + "', " + vendedor.ToString() + ", " + filial.ToString() + ", " + conta.ToString() + ", " + prx.ToString() + ", '" + uid + "', 0);";
                                    comandos = comandos + qry + "_#_";
                                }
                            }
                        }



                    }
                    catch (Exception e45)
                    {
                        Toast.MakeText(this, "Exportar vendas (C): " + e45.Message + "\nVenda não transmitida...", ToastLength.Long).Show();                        
                        Toast.MakeText(this, "Exportar vendas (C): " + e45.Message + "\nVenda não transmitida...", ToastLength.Long).Show();
                        continue;
                    }
                    //5 - Gravando tudo numa transação...

                    try
                    {
                        if (publico.apiready == false)
                        {
                            string[] linhas=null;
                            // The batch ends with a separator, so the last split entry is empty
                            // and the Trim check skips it.
                            linhas = comandos.Split(new[] { "_#_" }, StringSplitOptions.None);
                            qry = "START TRANSACTION;";
                            // Direct mode wraps the statements in START TRANSACTION and COMMIT on
                            // the same connection.
                            await Task.Run(() => { cmd = new MySqlCommand(qry, con); cmd.ExecuteNonQuery(); cmd.Dispose(); });
                            
                            for ( y = 0; y < linhas.Length; y++)
                            {
                                if(linhas[y].Trim() != "")
                                {
                                    qry = linhas[y].Trim();
                                    await Task.Run(() =>
                                    {
                                        cmd = new MySqlCommand(qry, con);
                                        cmd.ExecuteNonQuery();
                                        cmd.Dispose();
                                    });
                                }
                            }
                            qry = "COMMIT;";
                            await Task.Run(() => { cmd = new MySqlCommand(qry, con); cmd.ExecuteNonQuery(); cmd.Dispose(); });
                        }                       
                        if (publico.apiready == true)
                        {
                            // API mode sends the whole batch as a TRANSACAO request.
                            s = "{ \"tipo\" : \"TRANSACAO\", \"comando\" : \"" + publico.TextoTo64(comandos) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                            result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                            if (result == false) { tErro.Text = "Gravar Venda " + prx.ToString() + ": Erro api...";  return; }                            
                            if (publico.dados.erro.Trim() != "") { tErro.Text = "Gravar Venda " + prx.ToString() + ": API: " + publico.dados.erro; return; }
                            GC.Collect();
                        }
                    }
                    catch (Exception e46)
                    {
                        // A failed commit stops the export. Sales already committed stay marked;
                        // this one and the rest stay pending.
                        Toast.MakeText(this, "Exportar vendas (T): " + e46.Message + "\nVendas Exportadas...\n" + qry, ToastLength.Long).Show();                        
                        Toast.MakeText(this, "Exportar vendas (T): " + e46.Message + "\nVendas Exportadas...\n" + qry, ToastLength.Long).Show();
                        return;
                    }
                    try
                    {
                        // Local flag set after the commit: Troca true and registro set to the
                        // order number used.
                        qry = "UPDATE Vendas SET Troca = True, registro = " + prx.ToString() + " WHERE (IdVenda = " + lven[i].IdVenda.ToString() + ");";
                        if (db.ExecutarCMD(qry) == false)
                        {
                            tErro.Text = db.resultado;
                            return;
                        }
                    }
                    catch (Exception wl)
                    {
                        Toast.MakeText(this, "Exportar vendas (7): " + wl.Message, ToastLength.Long).Show();
                        Toast.MakeText(this, "Exportar vendas (7): " + wl.Message, ToastLength.Long).Show();
                        return;
                    }
                    prx++;
                }
            // nt lists the sales left pending because their client was still new.
            tErro.Text = lven.Count.ToString() + " vendas exportadas.\n" + nt;
            GC.Collect();
            
            
        }
        catch (Exception y6)
        {
            Toast.MakeText(this, "Exportar vendas (G): " + y6.Message, ToastLength.Long).Show();    
            Toast.MakeText(this, "Exportar vendas (G): " + y6.Message, ToastLength.Long).Show();            
        }
        
    }
    /// <summary>
    /// Maps a carteira Sigla to the first movement code written to movtocaixa. PRZ and VAL are
    /// renamed, the other listed codes pass unchanged, and any other value falls back to "VIS".
    /// </summary>
    public string TipoMovS(string sigla)
    {
        switch (sigla)
        {
            case "VIS":
                return "VIS";
            case "PIX":
                return "PIX";
            case "CRD":
                return "CRD";
            case "CDB":
                return "CDB";
            case "CHQ":
                return "CHQ";
            case "PRZ":
                return "VPZ";
            case "CRP":
                return "CRP";
            case "VAL":
                return "VLE";
            default:
                return "VIS";
        }
    }
    /// <summary>
    /// Maps a carteira Sigla to the second movement code. CRD and CRP both yield "XVR", and any
    /// unlisted value yields "XVV".
    /// </summary>
    public string TipoMovX(string sigla)
    {
        switch (sigla)
        {
            case "VIS":
                return "XVV";
            case "PIX":
                return "XVX";
            case "CRD":
                return "XVR";
            case "CDB":
                return "XVD";
            case "CHQ":
                return "XVC";
            case "PRZ":
                return "XVP";
            case "CRP":
                return "XVR";
            case "VAL":
                return "XVL";
            default:
                return "XVV";
        }
    }
    /// <summary>
    /// Backslashes are doubled first and then single quotes, so the text fits inside a
    /// single-quoted SQL literal. For example, O'Brien becomes O''Brien. A null value is returned
    /// as null, and concatenating it adds nothing.
    /// </summary>
    private static string Escapar(string texto)
    {
        if (texto == null) { return texto; }
        return texto.Replace("\\", "\\\\").Replace("'", "''");
    }
    //-------------------------------------------------------------------------------------------------
    private async Task ExportarRecebimentos(object sender, EventArgs e)
    {
        // Sends every local receipt to the server as areceber updates plus recebimentos rows, all
        // in one transaction. With an open load it also records the receipts against that load,
        // then clears the local Recebimentos table.
        string[] linhas;
        int i = 0;
        string qry = "", comandos = "", uid = System.Guid.NewGuid().ToString();

        long carga = 0;
        string uidcarga = "";
        string s = "";
        try
        {
            if (publico.remoto)
            {
                servidor = config.GetString("servremoto", ""); serv.servidor = config.GetString("servremoto", "");
            }
            else
            {
                servidor = config.GetString("servidor", ""); serv.servidor = config.GetString("servidor", "");
            }
            
            if (publico.apiready == false)
            {
                user = config.GetString("user", "");
                senha = config.GetString("senha", "");
                esquema = config.GetString("esquema", "");
                porta = config.GetLong("porta", 3306);

                cs = @"Server = " + servidor + "; Port = " + porta.ToString() + "; database = " + esquema + "; User Id = " + user + "; Password = " + senha + "; charset = utf8";
                await Task.Run(() => { con = new MySqlConnection(cs); con.Open(); });
            }
            try
            {
                // Same open-load lookup as in ExportarPedidos; without an open load, carga stays 0
                // and no load rows are added.
                qry = "SELECT Id, UID FROM carregamento WHERE ((Vendedor = " + vendedor.ToString() + ") AND (Acertado = False)) ORDER BY Id DESC;";
                if (publico.apiready == false) { await Task.Run(() => { dad = new MySqlDataAdapter(qry, con); tab = new DataTable(); dad.Fill(tab); dad.Dispose(); }); }
                if (publico.apiready == true)
                {
                    s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    if (result == false) { tErro.Text = "Ler Carga: Erro api...";  return; }                    
                    if (publico.dados.erro.Trim() != "") { tErro.Text = "Ler Carga: API: " + publico.dados.erro; return; }
                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
                    GC.Collect();
                }
                carga = 0;
                if (tab != null)
                {
                    if (tab.Rows.Count > 0) { carga = long.Parse(tab.Rows[0][0].ToString()); uidcarga = tab.Rows[0][1].ToString().Trim(); }
                    tab.Dispose();
                }
            }
            catch (Exception gf)
            {
                Toast.MakeText(this, "Procurar Carga (2): " + gf.Message, ToastLength.Long).Show();                
                Toast.MakeText(this, "Procurar Carga (2): " + gf.Message, ToastLength.Long).Show();
                return;
            }

            // All receipts of one run share a UID made of "AND", the seller as three digits and a
            // GUID. For vendedor 5 it starts with "AND005".
            uid = "AND" + vendedor.ToString("000") + uid;
            List<Recebimentos> f = db.ListarRecbtos();
                i = 0;
                while (i < f.Count)
                {
                    // Mode "Q" settles the title: Pago grows, Condicao becomes 'P' and DtaPagto
                    // takes the receipt date. Any other mode only adds to Pago, so the title stays
                    // open.
                    if (f[i].modo.Trim() == "Q")
                    {
                        qry = "UPDATE areceber SET Pago = Pago + " + f[i].valor.ToString("0.00").Replace(",", ".") + ", Condicao = 'P', DtaPagto = '" + f[i].data.ToString("yyyy-MM-dd") + "'  WHERE (Controle = " + f[i].id.ToString() + ");";
                        comandos = comandos + qry + "_#_";
                    }
                    else
                    {
                        qry = "UPDATE areceber SET Pago = Pago + " + f[i].valor.ToString("0.00").Replace(",", ".") + " WHERE (Controle = " + f[i].id.ToString() + ");";
                        comandos = comandos + qry + "_#_";
                    }
                    // The receipt row is written with INSERT ... SELECT so each value is named by
                    // its column alias; Original is always 0.
                    qry = "INSERT INTO recebimentos SELECT 0 AS Sequencia, " + f[i].id.ToString() + " AS Conta, '" + f[i].data.ToString("yyyy-MM-dd") + "' AS Data, " + f[i].valor.ToString("0.00").Replace(",", ".") + " AS Valor, 0 AS Desconto, 0 AS Juros, " + filial.ToString() + " AS Filial, 'ANDROID - Vendedor " + vendedor.ToString("000") + "' AS Obs, '" + uid + "' AS UID, " + f[i].carteira.ToString() + " AS Carteira, 0 AS Original;";
                    comandos = comandos + qry + "_#_";
                    if (carga != 0)
                    {
                        // This row copies the just-inserted receipt into carregamento_recebidos by
                        // matching Conta, Data and the run's UID, so it must follow the
                        // recebimentos insert inside the batch.
                        qry = "INSERT INTO carregamento_recebidos SELECT 0 AS Id, " + carga.ToString() + " AS Carregamento, t.Data, t.Conta, t.Valor, t.Carteira, t.Sequencia AS Recibo FROM recebimentos t WHERE ((Conta  = " + f[i].id.ToString() + ") AND (Data = '" + f[i].data.ToString("yyyy-MM-dd") + "') AND (UID = '" + uid + "'))";
                        comandos = comandos + qry + "_#_";
                    }
                    i += 1;
                }
            linhas = comandos.Split(new[] { "_#_" }, StringSplitOptions.None);
            if (publico.apiready == false)
            {
                // Direct mode runs the statements between START TRANSACTION and COMMIT on one
                // connection; empty split entries are skipped.
                await Task.Run(() => { cmd = new MySqlCommand("START TRANSACTION", con); cmd.ExecuteNonQuery(); cmd.Dispose(); });
                for (i = 0; i < linhas.Length; i++)
                {
                    if (linhas[i].Trim() != "")
                    {
                        qry = linhas[i].Trim();
                        await Task.Run(() => { cmd = new MySqlCommand(linhas[i], con); cmd.ExecuteNonQuery(); cmd.Dispose(); });
                    }
                }
                await Task.Run(() => { cmd = new MySqlCommand("COMMIT", con); cmd.ExecuteNonQuery(); cmd.Dispose(); });
            }            
            if (publico.apiready == true)
            {
                s = "{ \"tipo\" : \"TRANSACAO\", \"comando\" : \"" + publico.TextoTo64(comandos) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                if (result == false) { tErro.Text = "Gravar Recebido: Erro api...";  return; }                
                if (publico.dados.erro.Trim() != "") { tErro.Text = "Gravar Recebido: API: " + publico.dados.erro; return; }
                GC.Collect();
            }
            // The local receipts are deleted only after the commit or the API call succeeded; an
            // earlier return keeps them for the next try.
            qry = "DELETE FROM Recebimentos;";
            db.ExecutarCMD(qry);

            Toast.MakeText(this, "Recebimentos Enviados...", ToastLength.Long).Show();            
            Toast.MakeText(this, "Recebimentos Enviados...", ToastLength.Long).Show();
            
        }
        catch (Exception y6)
        {
            Toast.MakeText(this, "Recebimentos: " + y6.Message + "\n" + qry, ToastLength.Long).Show();            
            Toast.MakeText(this, "Recebimentos: " + y6.Message + "\n" + qry, ToastLength.Long).Show();
        }
    }
    /// <summary>
    /// Writes to tErro through View.Post, so it can be called from a thread-pool thread such as the
    /// one running EnviarEmpenhos.
    /// </summary>
    public void Mostrar(string texto)
    {
        Action p = delegate
        {
            tErro.Text = texto;
        };
        tErro.Post(p);
    }

    /// <summary>
    /// Sends each new local sale to the server as an empenho with its items and stock withdrawal,
    /// then deletes the sale locally. Every read and write here goes through publico.AcessarApi;
    /// there is no direct MySQL path.
    /// </summary>
    public async Task EnviarEmpenhos()
    {
        long prx = 0;
        string s = "";
        List<Vendas> lven;
        List<VendasItens> lite;
        int i = 0, x = 0;
        string linha;
        try
        {
            // The next empenho Id is the server's highest Id plus one, or 1 when the table is
            // empty.
            qry = "SELECT Id FROM empenho ORDER BY Id DESC LIMIT 0,1;";
            s = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + publico.TextoTo64(qry) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
            result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
            if (result == false) { Mostrar("Ler Carga: Erro api...");  return; }
            if (publico.dados.erro.Trim() != "") { Mostrar("Ler Carga: API: " + publico.dados.erro); return; }
            tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), this);
            GC.Collect();
            prx = 1;
            if (tab.Rows.Count > 0)
            {
                prx = long.Parse(tab.Rows[0]["Id"].ToString()); prx++;
            }
            tab.Dispose(); GC.Collect();
            
            // Both a null list and an empty list end with the same message.
            lven = db.ListarVendasNovas();
            if (lven == null) { GC.Collect(); Mostrar("Não há pedidos para exportar..."); return; }
            if (lven.Count < 1) { lven = null; GC.Collect(); Mostrar("Não há pedidos para exportar...");  return; }

            for ( i = 0; i < lven.Count; i++)
            {
                linha = "";
                // The empenho header uses the shared vendedor field as Funcionario and the sale's
                // client as Area.
                qry = "INSERT INTO empenho (Id, Funcionario, DataHora, Utilizada, Cancelada, DataHoraRetorno, Area) VALUES (" + prx.ToString() + ", ";
                qry += vendedor.ToString() + ", '" + lven[i].Data.ToString("yyyy-MM-dd HH:mm:ss") + "', False, False, Null, " + lven[i].Cliente.ToString() + ");";
                linha = linha + qry + "_#_";
                lite = db.ListarItens(lven[i].IdVenda);
                if (lite != null)
                {
                    for (x = 0; x < lite.Count; x++)
                    {
                        // Each item adds an empenhoitens row, a stock movement and a decrement of
                        // produtos.Estoque.
                        qry = "INSERT INTO empenhoitens (Id, Empenho, Produto, Descricao, Qtde, QtdeUsada, QtdeDevolvida, DataHoraDevolucao, QuemRegistrou) VALUES (0, " + prx.ToString() + ", ";
                        qry += lite[x].Produto.ToString() + ", '" + Escapar(lite[x].Descricao.Trim()) + "', " + lite[x].Qtde.ToString("0.000").Replace(",", ".");
                        qry += ", 0, 0, Null, 0);";
                        linha = linha + qry + "_#_";
                        qry = "INSERT INTO movtoprodutos (CodMovimento, CodProduto, Grade, Data, QtdeEntrada, VlrEntrada, QtdeSaida, VlrSaida, Operacao, Ponto, CadastroPor, Filial, Lote, UID) VALUES (0, " + lite[x].Produto.ToString() + ", '', '";
                        // Movements go to branch 1 with CodMovimento 0, and their UID is "EMPENHO"
                        // plus the Id as eight digits. For example, Id 42 gives "EMPENHO00000042".
                        qry += lven[i].Data.ToString("yyyy-MM-dd HH:mm:ss") + "', 0, 0, " + lite[x].Qtde.ToString("0.000").Replace(",", ".") + ", 0, 'EMPENHO', 'EST', " + prx.ToString() + ", 1, 0, 'EMPENHO" + prx.ToString("00000000") + "');";
                        linha = linha + qry + "_#_";
                        qry = "UPDATE produtos SET Estoque = Estoque - " + lite[x].Qtde.ToString("0.000").Replace(",", ".") + " WHERE CodProduto = " + lite[x].Produto.ToString() + ";";
                        linha = linha + qry + "_#_";
                    }
                    // One TRANSACAO request per sale; a sale whose item list is null is neither
                    // sent nor deleted.
                    s = "{ \"tipo\" : \"TRANSACAO\", \"comando\" : \"" + publico.TextoTo64(linha) + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";
                    result = Task.Run(() => { return result = publico.AcessarApi(s, this, 0).Result; }).Wait(publico.espera) && result;
                    if (result == false) { Mostrar("Empenho " + i.ToString() + ": Erro api...");  return; }                    
                    if (publico.dados.erro.Trim() != "") { Mostrar("Empenho " + i.ToString() + ": API: " + publico.dados.erro); return; }
                    // Items and sale are deleted locally only after the server accepted the batch;
                    // any API failure returns with both kept.
                    qry = "DELETE FROM VendasItens WHERE (IdVenda = " + lven[i].IdVenda.ToString() + ");";
                    db.ExecutarCMD(qry);
                    qry = "DELETE FROM Vendas WHERE (IdVenda = " + lven[i].IdVenda.ToString() + ");";
                    db.ExecutarCMD(qry);
                    GC.Collect();
                    // prx advances only for sales sent, so Ids stay consecutive.
                    prx++;
                }                
            }
        }
        catch ( Exception e)
        {
            Mostrar(e.Message);
        }
    }

}
}
