/*
 * Holds the app's shared static state and its helper routines. It talks to a remote HTTP API that
 * runs SQL sent as base64 JSON and returns result tables as base64 XSD and XML. It also formats
 * fixed-width order receipts for a Bluetooth printer, draws a three-page contract PDF, and formats
 * and checks Brazilian document numbers and phone numbers. AcessarApi is the single transport: it
 * stores the parsed reply in the static dados, and APILer, APIExecutar, VerificarServico and
 * QtdeDisponivel read dados right after it, so overlapping calls would see each other's replies.
 * Failures come back as false, null, "" or -1, with the reason in the static erro and usually also
 * a row written through gravarelog. The receipt and PDF routines load records through MeuDB and
 * lay out text with NoCentro, AEsquerda, ADireita and the two Justificar overloads.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Preferences;
using System.Data;
using Android.App;
using MySql.Data.MySqlClient;
using Android.Widget;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using System.Data.Common;
using DaltaTro.Resources.DataHelper;
using System.Text;
using Android.Graphics;
using Android.Hardware;
using Android.Graphics.Pdf;
using Android.Provider;
using Xamarin.Essentials;
using Android.OS;
using System.Xml;
using Android.Telephony;
using Android.Graphics.Drawables;
using System.Net.NetworkInformation;
using System.Linq;
using System.Threading;
using Plugin.Connectivity;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Bluetooth;
using Android;

namespace DaltaTro
{
    /// <summary>
    /// Every member is static, so each field is process-wide state shared by all screens. A value
    /// set on one screen, such as the selected client, sale or quantity, stays visible everywhere
    /// until some code overwrites it.
    /// </summary>
    public static class publico
    {
        public static string versao = "2.01.12";
        public static bool processando = false;
        /// <summary>
        /// Chooses which preference key QtdeDisponivel reads for the server host: "servremoto" when
        /// true, "servidor" when false. The chosen host is also copied into serv.servidor, which
        /// AcessarApi and AcessarFiscal use to build their URLs.
        /// </summary>
        public static bool remoto = false;
        public static List<Conectados> Dispositivos;
        /// <summary>
        /// Bluetooth printer address that both receipt routines hand to PrintToBT.endereco. It is
        /// passed through as is, even when empty.
        /// </summary>
        public static string DispSelecionado = "";
        /// <summary>
        /// Selects the receipt layout in ImprimirPedido: true keeps the 48-column layout, false
        /// hands the job to ImprimirPedido58, which uses 32 columns.
        /// </summary>
        public static bool t80mm = false;
        public static bool envioauto = false;
        public static double ultqtde = 0.0;
        public static bool patac = false;
        /// <summary>
        /// Set by Contrato to the full path of the PDF it has just written, so another screen can
        /// attach or reopen the same file.
        /// </summary>
        public static string nomeanexo = "";
        /// <summary>
        /// Default API timeout, which AcessarApi reads in two ways: values above 1000 are
        /// milliseconds, anything else is seconds. So 30000 means 30 s and 20 means 20 s. APILer
        /// and APIExecutar also pass this value to Task.Wait, which always takes it as
        /// milliseconds.
        /// </summary>
        public static int espera = 30000;
        public static long rota = 0;
        /// <summary>
        /// Static branch number. QtdeDisponivel reads its own value from preferences instead, and
        /// the print and contract routines take a filial parameter that hides this field.
        /// </summary>
        public static long filial = 1;
        public static long pcliente = 0;
        public static string ncliente = "";
        public static bool atacado = false;
        /// <summary>
        /// Database name sent, trimmed, as the "nomebd" member of every JSON request this class
        /// builds, so the server knows which database to run the command on.
        /// </summary>
        public static string nomebd = "";
        public static long pobras = 0;
        public static long pcarteira = 0;
        public static string ncarteira = "";
        public static string scarteira = "";
        public static long venda = 0;
        public static double vvalor = 0.0;
        public static string vpagtos = "";
        public static string parcelas = "";
        public static double vparcelar = 0;
        public static int nparcelas = 0;
        public static int dparcelas = 0;
        public static int fparcelas = 0;
        /// <summary>
        /// Last error text. Methods here return false, null, "" or -1 on failure and leave the
        /// reason in this field, so read it right after the failing call, before another call
        /// overwrites it.
        /// </summary>
        public static string erro = "";
        public static bool operacaook = false;
        /// <summary>
        /// When true, the stock queries in QtdeDisponivel go through the HTTP API. When false, they
        /// open a direct MySQL connection with credentials taken from preferences.
        /// </summary>
        public static bool apiready = false;
        /// <summary>
        /// Private flag that the API wrappers fill from AcessarApi inside Task.Run. APILer,
        /// APIExecutar and QtdeDisponivel all write this same field.
        /// </summary>
        private static bool result = false;
        public static long vernota = 0;
        /// <summary>
        /// Default shared preferences, reloaded from the given context on each QtdeDisponivel call.
        /// </summary>
        private static ISharedPreferences config;
        /// <summary>
        /// Last reply parsed by AcessarApi or AcessarFiscal. Callers read its erro, msg, xsd and
        /// xml members right after a successful call, because the next call replaces the whole
        /// object.
        /// </summary>
        public static retorno dados;
        /// <summary>
        /// Quantity dialog opened by GravarQtdeCarregada. It is kept static so the button handlers
        /// and a later call can dismiss it, and it is set back to null once the dialog is closed.
        /// </summary>
        public static Dialog dmessage = null;
        /// <summary>
        /// Context on which GravarQtdeCarregada builds its dialog. It must point to a live activity
        /// before that method is called.
        /// </summary>
        public static Context contextoatual = null;
        /// <summary>
        /// Quantity typed in the GravarQtdeCarregada dialog: the parsed value after OK, or 0 after
        /// Cancel or when the text does not parse.
        /// </summary>
        public static double qtdelida = 0;
        public static long produto = 0;
        public static double qtdesel = 0;
        public static string unidsel = "";
        public static double fatorsel = 0;
        public static double precosel = 0;
        /// <summary>
        /// Quantity this device has sold locally, stored by the last QtdeDisponivel call so a
        /// screen can show it apart from the net available figure.
        /// </summary>
        public static double vendido = 0;
        public static Bitmap foto = null;
        public static string tipoc = "";
        public static long vendedor = 0;
        public static bool fecharsplash = false;
        public static bool loaded = false;
        public static long cvenda = 0;
        public static string filtro = "";
        public static string modoconsulta = "E";
        public static string tipoprecoc = "V";
        public static bool usaratacado = false;
        /// <summary>
        /// Label of the button last pressed in ShowDialogo. It keeps its previous value until the
        /// user answers a new dialog.
        /// </summary>
        public static string retdialogo = "";
        public static string assunto = "";
        public static string anexo = "";
        public static string clipagtos = "";
        public static List<ProdRow> pselecionados;
        public static long cliselecionado = 0;
        public static bool liberapreco = false;
        public static bool liberacusto = false;
        public static Intent actqtde;
        /// <summary>
        /// Builder shared by Alerta and ShowDialogo. Each new call replaces it, and the button
        /// handlers dispose whatever builder this field holds at click time.
        /// </summary>
        public static AlertDialog.Builder alerta;
        /// <summary>
        /// Dialog created from alerta. A second Alerta or ShowDialogo call while one is open
        /// replaces this reference, so the first dialog's button then disposes the newer dialog.
        /// </summary>
        public static Android.App.Dialog dialogo;
        public static string b64nota = "";
        public static bool pedirvencto = false;
        public static bool selok = false;
        public static DateTime datasel;
        public static string b64assinado = "";
        public static Bitmap assinado;


        /// <summary>
        /// Posts a prebuilt JSON body to the mail relay and logs the relay's result text. It
        /// returns true whenever a reply parsed, whatever the relay said. Network errors, the
        /// 10-second timeout or an unparsable body return false with the message in erro. The
        /// method is marked async but blocks on .Result, so it runs to completion on the caller's
        /// thread.
        /// </summary>
        public static async Task<bool> EnviarEmail(string envio)
        {
            string url = "";
            try
            {
                // The reply is expected to deserialize into mailretorno, whose result member is
                // logged below.
                mailretorno mr;
                var client = new HttpClient();
                client.Timeout = new System.TimeSpan(0, 0, 10);
                var content = new StringContent(envio, Encoding.UTF8, "application/json");
                // The endpoint is fixed; only the JSON body changes between calls.
                url = "http://relay.example:8888/apis/apiemail.php";
                var response2 = client.PostAsync(url, content).Result;
                url = response2.Content.ReadAsStringAsync().Result;

                mr = new mailretorno();
                // An empty body deserializes to null. mr.result then throws on the next line, and
                // the catch turns that into false.
                mr = JsonConvert.DeserializeObject<mailretorno>(url);
                // Logged under the module name "EMail" with the relay's own text as the message.
                gravarelog("EMail", mr.result, "");
                return true;
            }
            catch (Exception ex)
            {
                gravarelog("API", ex.Message, ex.ToString());
                erro = ex.Message;
                return false;
            }


        }

        /// <summary>
        /// Same request pattern as EnviarEmail against a second endpoint, but it returns the
        /// reply's result text instead of a flag. Any failure returns "" with erro set, so an empty
        /// string cannot be told apart from a relay that answered with an empty result.
        /// </summary>
        public static async Task<string> GerarLink(string envio)
        {
            string url = "";
            try
            {
                mailretorno mr;
                var client = new HttpClient();
                client.Timeout = new System.TimeSpan(0, 0, 10);
                var content = new StringContent(envio, Encoding.UTF8, "application/json");
                url = "https://www.vendor.example/apis/smail.php";
                var response2 = client.PostAsync(url, content).Result;
                url = response2.Content.ReadAsStringAsync().Result;

                mr = new mailretorno();
                mr = JsonConvert.DeserializeObject<mailretorno>(url);
                gravarelog("EMail", mr.result, "");
                return mr.result;
            }
            catch (Exception ex)
            {
                gravarelog("API", ex.Message, ex.ToString());
                erro = ex.Message;
                return "";
            }


        }

        /// <summary>
        /// Single transport for the general API. It posts the JSON envelope to port 63313 on
        /// serv.servidor and stores the deserialized reply in dados. True means only that an HTTP
        /// reply was read and parsed; callers must still check dados.erro. Like the mail methods it
        /// is async in name only and blocks on .Result.
        /// </summary>
        public static async Task<bool> AcessarApi(string envio, Context contexto, int tempo = 0)
        {
            string url = "";
            try
            {
                var client = new HttpClient();
                // A tempo of 0 means use the shared default. VerificarServico passes 3 to get a
                // short probe, and that value is always taken as seconds.
                if (tempo == 0)
                {
                    // Example: espera 30000 gives a 30 000 ms timeout, while espera 45 is taken as
                    // 45 s, because values up to 1000 are read as seconds.
                    if (espera > 1000)
                    {
                        client.Timeout = TimeSpan.FromMilliseconds(espera);
                    }
                    else
                    {
                        client.Timeout = TimeSpan.FromSeconds(espera);
                    }
                }
                else
                {
                    client.Timeout = TimeSpan.FromSeconds(tempo);
                }
                var content = new StringContent(envio, Encoding.UTF8, "application/json");
                // serv.servidor must already hold the host name or address; QtdeDisponivel sets it
                // from preferences.
                url = "http://" + serv.servidor + ":63313/api/geral";
                // An HTTP error status does not throw here. Its body is parsed like any other
                // reply, and a body that is not the expected JSON makes the call fail through the
                // catch.
                var response2 = client.PostAsync(url, content).Result;
                url = response2.Content.ReadAsStringAsync().Result;
                // The new object is immediately replaced by the deserialized one. If the body is
                // empty, dados becomes null and the log line below throws into the catch.
                dados = new retorno();
                dados = JsonConvert.DeserializeObject<retorno>(url);
                // Every parsed reply is logged, with the server's erro text whether empty or not,
                // so the local log records each API round trip.
                gravarelog("API", dados.erro, "");
                return true;
            }
            catch (Exception ex)
            {
                gravarelog("API", ex.Message, ex.ToString());
                erro = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Probes the API with a "CONECTADO" request. It returns true only when the reply's msg,
        /// trimmed, is exactly "CONECTADO"; any other msg is stored in erro and logged. The HTTP
        /// timeout is 3 s and the task is given at most 4 s.
        /// </summary>
        public static bool VerificarServico(Context contexto)
        {
            string comando = "";
            bool resultado = false;
            try
            {
                // Envelope shared by all API calls: tipo selects the operation, comando carries
                // base64 text, and nomebd names the database. Values are spliced into the JSON
                // text as is, so nomebd must not contain quotes.
                comando = "{ \"tipo\" : \"CONECTADO\", \"comando\" : \"" + TextoTo64("nada") + "\", \"nomebd\" : \"" + nomebd.Trim() + "\" }";
                // If the 4-second wait runs out first, resultado is still false here and the
                // method reports failure, even if the request completes later in the background.
                Task.Run(() => resultado = AcessarApi(comando, contexto, 3).Result).Wait(4000);
                if (resultado)
                {
                    // A reply that parsed but carries a different msg counts as not connected. The
                    // server's message becomes erro so the screen can show why.
                    if (dados.msg.Trim() != "CONECTADO")
                    {
                        erro = dados.msg.Trim();
                        gravarelog("comunic", erro,"");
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
                erro = ex.Message;
                gravarelog("comunic", ex.Message,ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Runs a read query through the API and returns the rows as a DataTable built from the
        /// reply's base64 schema and data. It returns null with erro set when the call fails or
        /// times out, when the server reports an error, or when the XML cannot be loaded.
        /// </summary>
        public static DataTable APILer(string query, Context contexto)
        {
            DataTable tabela = null;
            string envio = "";
            try
            {
                // The SQL text travels base64-encoded, so quotes and line breaks inside the query
                // do not break the JSON envelope.
                envio = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + TextoTo64(query) + "\", \"nomebd\" : \"" + nomebd.Trim() + "\" }";
                // Wait(espera) returns false on timeout, so "&& result" gives false both for a
                // timeout and for a failed call. When the wait does finish, result already holds
                // the answer that AcessarApi set inside the task.
                result = Task.Run(() => result = AcessarApi(envio, contexto).Result).Wait(espera) && result;
                if (!result)
                {
                    erro = "Erro api...";
                    gravarelog("APILer", "Erro api...", "");
                    return null;
                }
                // A non-empty dados.erro means the server rejected the query even though the
                // transport succeeded.
                if (dados.erro.Trim() != "")
                {
                    erro = "APILEr: " + dados.erro;
                    gravarelog("comunic", dados.erro,"");
                    return null;
                }
                // Both parts arrive base64-encoded. A part that does not decode becomes "",
                // MontarTabela then fails on it, and this method returns null.
                tabela = MontarTabela(TextoFrom64(dados.xsd), TextoFrom64(dados.xml), contexto);
                if (tabela == null)
                {
                    // MontarTabela has already put its own message in erro; this line only adds a
                    // prefix to it.
                    erro = "APILer: " + erro;
                    gravarelog("APILer", erro, "");
                    return null;
                }
                GC.Collect();
                return tabela;
            }
            catch (Exception ex)
            {
                gravarelog("APILer", ex.Message, ex.ToString());
                erro = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Same flow as APILer but with tipo "EXECUTAR", for statements that return no rows. It
        /// returns true only when the call finishes within espera and dados.erro is empty; the
        /// reply's xsd and xml are not read.
        /// </summary>
        public static bool APIExecutar(string query, Context contexto)
        {
            string envio = "";
            try
            {
                envio = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + TextoTo64(query) + "\", \"nomebd\" : \"" + nomebd.Trim() + "\" }";
                // Same timeout-and-result rule as in APILer: a wait that times out and a failed
                // call both end as false.
                result = Task.Run(() => result = AcessarApi(envio, contexto).Result).Wait(espera) && result;
                if (!result)
                {
                    erro = "APIExec..";
                    gravarelog("APIExec", "Erro api..", "Erro api...");
                    return false;
                }
                // The server's error text is written both as the message and as the details of the
                // log row.
                if (dados.erro.Trim() != "")
                {
                    erro = "APIExec: " + dados.erro;
                    gravarelog("APIExec", dados.erro , dados.erro);
                    return false;
                }
                GC.Collect();
                return true;
            }
            catch (Exception ex)
            {
                gravarelog("APIExec", ex.Message, ex.ToString());
                erro = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Posts to the fiscal endpoint on the same host and port with a fixed 30-second timeout,
        /// and stores the reply in dados just like AcessarApi. Unlike AcessarApi, it logs nothing:
        /// failures are shown as a toast on contexto and put in erro.
        /// </summary>
        public static async Task<bool> AcessarFiscal(string envio, Context contexto)
        {
            string url = "";
            try
            {
                var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                var content = new StringContent(envio, Encoding.UTF8, "application/json");
                url = "http://" + serv.servidor + ":63313/api/fiscal";
                var response2 = client.PostAsync(url, content).Result;
                url = response2.Content.ReadAsStringAsync().Result;
                // Callers read dados after a true return; dados.erro is not checked here.
                dados = new retorno();
                dados = JsonConvert.DeserializeObject<retorno>(url);
                return true;
            }
            catch (Exception ex)
            {
                erro = ex.Message;
                Toast.MakeText(contexto, "FI: " + ex.Message, ToastLength.Short).Show();
                Toast.MakeText(contexto, "FI: " + ex.Message, ToastLength.Short).Show();
                return false;
            }
        }

        /// <summary>
        /// Opens a quantity-entry dialog for a product on contextoatual and returns at once. The
        /// typed value reaches qtdelida only when the user presses OK, or 0 on Cancel, so callers
        /// must read qtdelida from a later event, not right after this call.
        /// </summary>
        public static void GravarQtdeCarregada(long produto, string descricao)
        {
            try
            {
                // Closes any dialog left open by a previous call, so only one quantity dialog
                // exists at a time.
                if (dmessage != null)
                {
                    dmessage.Dismiss();
                    dmessage.Dispose();
                    dmessage = null;
                }
                dmessage = new Dialog(contextoatual);
                dmessage.SetContentView(Resource.Layout.quantidade);
                // AdjustResize lets the window shrink when the soft keyboard opens, keeping the
                // buttons reachable while the user types.
                dmessage.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
                dmessage.Show();
                TextView tv1 = dmessage.FindViewById<TextView>(Resource.Id.proservice);
                // Product code padded to at least four digits before the description: product 42
                // shows as "0042 - " followed by its name.
                tv1.Text = produto.ToString("0000") + " - " + descricao;
                EditText eqtd = dmessage.FindViewById<EditText>(Resource.Id.pcodigo);
                Button okbt = dmessage.FindViewById<Button>(Resource.Id.btninsatu);
                okbt.Click += delegate
                    {
                        // TryParse sets qtdelida to 0 when the text is not a number, so a blank or
                        // malformed entry is read as a zero quantity.
                        double.TryParse(eqtd.Text, out qtdelida);
                        dmessage.Dismiss();
                        dmessage.Dispose();
                        dmessage = null;
                    };
                Button cnbt = dmessage.FindViewById<Button>(Resource.Id.btncanatual);
                cnbt.Click += delegate
                {
                    // Cancel always resets the quantity to 0, so a value left from an earlier
                    // dialog cannot leak into this one.
                    qtdelida = 0;
                    dmessage.Dismiss();
                    dmessage.Dispose();
                    dmessage = null;
                };
            }
            catch (Exception ex)
            {
                erro = ex.Message;
                return;
            }
        }

        /// <summary>
        /// Rebuilds a DataTable from the schema and data XML returned by the API. The schema must
        /// be read first: a DataTable cannot infer columns from data alone, so ReadXml without a
        /// schema throws. Any failure sets erro, shows a toast on contexto and returns null.
        /// </summary>
        public static DataTable MontarTabela(string xsd, string xml, Context contexto)
        {
            DataTable dt = null;
            try
            {
                dt = new DataTable();
                TextReader schemaReader = new StringReader(xsd);
                dt.ReadXmlSchema(schemaReader);
                // The same reader variable is reused for the data. Only this second reader is
                // disposed, and StringReader holds no outside resources.
                schemaReader = new StringReader(xml);
                dt.ReadXml(schemaReader);
                schemaReader.Dispose();
                return dt;
            }
            catch (Exception ex)
            {
                erro = ex.Message;
                Toast.MakeText(contexto, "LM: " + ex.Message, ToastLength.Short).Show();
                Toast.MakeText(contexto, "LM: " + ex.Message, ToastLength.Short).Show();
                return null;
            }
        }

        /// <summary>
        /// Centers text in a fixed width by padding on the left only. Text at or above the width is
        /// cut to that width; otherwise half the spare columns, rounded down, go before it.
        /// Example: "ABC" in 10 columns leaves 7 spare, so 3 spaces are added, giving "   ABC". The
        /// width check uses the untrimmed length while the output uses the trimmed text.
        /// </summary>
        public static string NoCentro(string texto, int larg)
        {
            string r = "";
            int tam = 0;
            try
            {
                if (texto.Length >= larg)
                {
                    r = texto.Substring(0, larg);
                    return r;
                }
                tam = texto.Length;
                tam = larg - tam;
                tam = tam / 2;
                r = new string(' ', tam) + texto.Trim();
                return r;
            }
            catch (Exception ex)
            {
                // A null text makes the Length call throw and comes back as null through this
                // catch.
                return texto;
            }
        }

        /// <summary>
        /// Cuts text to at most larg characters without any padding. Shorter text comes back
        /// unchanged, and a null text throws because there is no try block.
        /// </summary>
        public static string AEsquerda(string texto, int larg)
        {
            if (texto.Length > larg)
            {
                return texto.Substring(0, larg);
            }
            return texto;
        }

        /// <summary>
        /// Right-aligns text in larg columns. Longer text keeps its last larg characters and
        /// shorter text gets spaces on the left. Example: "12345" in 3 columns gives "345"; "ab" in
        /// 5 gives "   ab". Used for dates and amounts so they line up at the right edge of the
        /// receipt.
        /// </summary>
        public static string ADireita(string texto, int larg)
        {
            string r = "";
            int tam = 0;
            tam = texto.Length;
            if (tam > larg)
            {
                // When the text is too long, the start index is its length minus larg, so the tail
                // survives. Amounts therefore keep their cents and lose leading characters
                // instead.
                tam = tam - larg;
                r = texto.Substring(tam, larg);
            }
            else if (tam == larg)
            {
                r = texto;
            }
            else if (tam < larg)
            {
                tam = larg - tam;
                r = new string(' ', tam) + texto;
            }
            return r;
        }

        /// <summary>
        /// Word-wraps text into lines no longer than larg, each ending with a newline. Despite the
        /// name, lines are not padded to full width. Words are joined with single spaces, and the
        /// trailing space counts toward the width. Example with width 5: "aa bb cc" gives "aa",
        /// "bb" and "cc" on three lines, because "aa bb " is 6 characters. A word longer than larg
        /// is kept whole on a line of its own.
        /// </summary>
        public static string Justificar(string texto, int larg)
        {
            string rt = "";
            string ta = "";
            string ar = "";
            string[] palavras = new string[64];
            int cp = 0;
            try
            {
                // Split on single spaces, so runs of spaces yield empty words that add one extra
                // space each. Trim does not remove them from the joined text.
                palavras = texto.Split(' ');
                for (cp = 0; cp < palavras.Length; cp++)
                {
                    ta = ta + palavras[cp].Trim() + " ";
                    // When adding this word overflows, the words gathered so far (ar) are emitted
                    // as a line, and the current word starts the next line.
                    if (ta.Length > larg)
                    {
                        rt = rt + ar.Trim() + System.Environment.NewLine;
                        ta = palavras[cp].Trim() + " ";
                        ar = "";
                    }
                    ar = ta;
                }
                // Emits the last partial line. An empty or all-space input returns "".
                if (ar.Trim() != "")
                {
                    rt = rt + ar.Trim() + System.Environment.NewLine;
                }
                return rt;
            }
            catch (Exception ex)
            {
                // On any exception, such as a null text, the input is returned with one newline,
                // so callers can still append the result.
                return texto + System.Environment.NewLine;
            }
        }

        /// <summary>
        /// Builds the 48-column receipt text for a stored order and sends it to the Bluetooth
        /// printer at DispSelecionado. If the order, its items, the customer or any item's product
        /// is missing, db.resultado is shown as a toast and nothing prints. A missing branch record
        /// only warns and prints a blank header line. When t80mm is false, the job goes to
        /// ImprimirPedido58, which repeats this layout in 32 columns.
        /// </summary>
        public static void ImprimirPedido(Context contexto, long pedido, long filial, long vendedor)
        {
            string p = "";
            string t = "";
            Vendas venda;
            Clientes cliente;
            Produtos prod;
            Empresa empresa;
            Carteiras crt;
            List<VendasItens> itens;
            List<Pagamentos> pagamentos;
            System.Xml.XmlDocument xmldados = new System.Xml.XmlDocument();
            System.Xml.XmlDocument xpar = new System.Xml.XmlDocument();

            int i = 0;
            int j = 0;
            // Characters per line on 80 mm paper. Every separator and alignment below uses this
            // value.
            int larg = 48;
            var db = new MeuDB();
            if (!publico.t80mm)
            {
                larg = 48;
                ImprimirPedido58(contexto, pedido, filial, vendedor);
                return;
            }
            try
            {
                // Order, items and customer are required. Each one is checked right after it is
                // loaded, so the receipt is built only from complete data.
                venda = db.LocalizarUmaVenda(pedido);
                if (venda == null)
                {
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    return;
                }
                itens = db.ListarItens(pedido);
                if (itens == null)
                {
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    return;
                }
                cliente = db.LocalizarUmCliente(venda.Cliente);
                if (cliente == null)
                {
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    return;
                }
                // The branch record is optional: without it the header block is replaced by one
                // empty line and printing continues.
                empresa = db.RetornarEmpresa(filial);
                if (empresa == null)
                {
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                }
                // Payments are not checked for null. An empty list switches the payment block to
                // the order's free-text terms further down.
                pagamentos = db.ListarPagamentos(pedido);
                // A row of larg dashes. These separators mark off the header, customer, items,
                // totals, payment and notes blocks.
                p = "".PadLeft(larg, '-') + "\n";
                p = p + "Pedido No. " + pedido.ToString() + "\n";
                // Print time, not order time: the date line always shows when the receipt was
                // produced, right-aligned.
                p = p + ADireita(DateTime.Now.ToString("dd/MM/yyyy HH:mm"), larg) + "\n";
                if (empresa != null)
                {
                    p = p + NoCentro(empresa.Fantasia, larg) + "\n";
                    p = p + NoCentro(empresa.Nome, larg) + "\n";
                    p = p + NoCentro(empresa.Logradouro + ", " + empresa.Numero, larg) + "\n";
                    p = p + NoCentro(empresa.Complemento + " - " + empresa.Bairro, larg) + "\n";
                    p = p + NoCentro(empresa.Cidade + " - " + empresa.UF, larg) + "\n";
                    p = p + NoCentro("Fones: " + empresa.Fones, larg) + "\n";
                }
                else
                {
                    p = p + "\n";
                }
                // Seller code padded to three digits, for example 7 prints as "Vendedor: 007".
                p = p + ADireita("Vendedor: " + vendedor.ToString("000"), larg) + "\n";
                // Changes the loaded customer in memory so the receipt falls back to the legal
                // name when the trade name is blank.
                if (cliente.Fantasia.Trim() == "")
                {
                    cliente.Fantasia = cliente.Nome;
                }
                p = p + "".PadLeft(larg, '-') + "\n";
                p = p + "CLIENTE" + "\n";
                p = p + "     " + AEsquerda(cliente.Fantasia, larg) + "\n";
                // Optional customer lines print only when their field has text, which keeps
                // receipts short for sparse records.
                if (cliente.Logradouro.Trim() != "")
                {
                    p = p + "     " + AEsquerda(cliente.Logradouro + ", " + cliente.Numero, larg) + "\n";
                }
                if (cliente.Bairro.Trim() != "" || cliente.Cidade.Trim() != "")
                {
                    p = p + "     " + AEsquerda(cliente.Bairro, larg) + "\n" + "     " + cliente.Cidade + " - " + cliente.UF + "\n";
                }
                if (cliente.Fone1.Trim() != "")
                {
                    p = p + "     Fones: " + cliente.Fone1 + " - " + cliente.Fone2 + "\n";
                }
                if (cliente.EMail.Trim() != "")
                {
                    p = p + "     E-Mail: " + cliente.EMail + "\n";
                }
                p = p + "".PadLeft(larg, '-') + "\n";
                // "Codigo Descricao " is 17 characters, so the column heading is right-aligned in
                // the remaining larg-17 = 31 columns.
                p = p + "Codigo Descricao " + ADireita("Qtd x Unt = Total", larg - 17) + "\n";
                p = p + "".PadLeft(larg, '-') + "\n";
                for (i = 0; i <= itens.Count - 1; i++)
                {
                    // The product record is only checked for existence. The description and prices
                    // printed come from the order item itself.
                    prod = db.LocalizarUmProduto(itens[i].Produto);
                    if (prod == null)
                    {
                        Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                        Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                        return;
                    }
                    // Each item takes two lines. First the code (at least three digits) and
                    // description, cut to the width. Then "qty x unit = total", right-aligned,
                    // with three decimals for quantity and two for money, using the current
                    // culture's number format.
                    p = p + AEsquerda(string.Format("{0:000}", itens[i].Produto) + " " + itens[i].Descricao, larg) + "\n";
                    p = p + ADireita(string.Format("{0:N3}", itens[i].Qtde) + " x " + string.Format("{0:N2}", itens[i].Unitario) + " = " + string.Format("{0:N2}", itens[i].Total), larg) + "\n";
                }
                p = p + "".PadLeft(larg, '-') + "\n";
                // Totals come from the stored order, not from summing the lines above, so they
                // show whatever freight and discount the order recorded.
                p = p + ADireita("Total Produtos: " + string.Format("{0:N2}", venda.VlrMerc), larg) + "\n";
                p = p + ADireita("Valor Frete:    " + string.Format("{0:N2}", venda.VlrFrete), larg) + "\n";
                p = p + ADireita("Valor Desconto: " + string.Format("{0:N2}", venda.VlrDesconto), larg) + "\n";
                p = p + ADireita("Total Geral:    " + string.Format("{0:N2}", venda.VlrTotal), larg) + "\n";
                p = p + "\n";
                p = p + "".PadLeft(larg, '-') + "\n";
                p = p + "Forma de Pagamento" + "\n";
                // With payment records, each one prints its wallet description and amount. Without
                // any, the order's free-text FormaPagto is word-wrapped instead.
                if (pagamentos.Count > 0)
                {
                    for (i = 0; i < pagamentos.Count; i++)
                    {
                        // Expects a wallet record for every payment's carteira, because its
                        // Descricao is read directly.
                        crt = db.LocalizarUmaCarteira(pagamentos[i].carteira);
                        if (pagamentos[i].parcelas.Trim() == "")
                        {
                            p = p + ADireita(crt.Descricao.Trim() + " R$ " + pagamentos[i].valor.ToString("##,##0.00"), larg) + "\n";
                        }

                        else
                        {
                            p = p + ADireita(crt.Descricao.Trim() + " R$ " + pagamentos[i].valor.ToString("##,##0.00"), larg) + "\n";
                            // parcelas holds an XML list of <par> elements, each with <vencto> and
                            // <valor> children. Each installment becomes its own right-aligned "
                            // -due R$ value" line under the payment. Each <par> is reparsed alone
                            // into xpar so the tag lookups find only that installment's children.
                            xmldados.LoadXml(pagamentos[i].parcelas);
                            for (j = 0; j < xmldados.GetElementsByTagName("par").Count; j++)
                            {
                                xpar.LoadXml(xmldados.GetElementsByTagName("par").Item(j).OuterXml);
                                t = " -" + xpar.GetElementsByTagName("vencto").Item(0).InnerText.Trim() + " R$ " +
                                    xpar.GetElementsByTagName("valor").Item(0).InnerText.Trim();
                                p = p + ADireita(t, larg) + "\n";
                            }
                        }

                    }

                }
                else
                {
                    // Free-text payment terms are wrapped to the receipt width, with no right
                    // alignment.
                    p = p + Justificar(venda.FormaPagto, larg);
                }
                p = p + "".PadLeft(larg, '-') + "\n";
                p = p + "Observacoes" + "\n";
                // Order notes are always printed under their heading. Empty notes produce no lines
                // at all.
                p = p + Justificar(venda.Obs, larg);
                p = p + "".PadLeft(larg, '-') + "\n";
                p = p + "\n" + "\n" + "\n";
                // Signature line: "(a)" followed by larg-12 underscores, 39 characters at width
                // 48, centered with 4 leading spaces. Blank lines follow it.
                p = p + NoCentro("(a)" + new string('_', larg - 12), larg) + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n";
                // PrintToBT receives the whole text at once. Printing happens through its Imprimir
                // call on contexto, using the address in DispSelecionado.
                PrintToBT print = new PrintToBT();
                print.endereco = DispSelecionado;
                print.mensagem = p;
                print.Imprimir(contexto);
            }
            catch (Exception ex)
            {
                Toast.MakeText(contexto, "Imprimir: " + ex.Message, ToastLength.Short).Show();
                Toast.MakeText(contexto, "Imprimir: " + ex.Message, ToastLength.Short).Show();
                return;
            }
        }

        /// <summary>
        /// 32-column version of the receipt for narrower paper. The data checks and block order are
        /// the same as in ImprimirPedido, but every customer line is printed even when its field is
        /// empty, and the item heading is shortened.
        /// </summary>
        public static void ImprimirPedido58(Context contexto, long pedido, long filial, long vendedor)
        {
            string p = "";
            string t = "";
            Vendas venda;
            Clientes cliente;
            Produtos prod;
            Empresa empresa;
            List<VendasItens> itens;
            List<Pagamentos> pagamentos;
            System.Xml.XmlDocument xmldados = new System.Xml.XmlDocument();
            System.Xml.XmlDocument xpar = new System.Xml.XmlDocument();
            Carteiras crt;
            int i = 0;
            int j = 0;
            // Characters per line on the narrow paper. Separators, centering and right alignment
            // below all use it.
            int larg = 32;
            var db = new MeuDB();

            string separa = "\n";
            string[] linhas;
            char[] delimiter = separa.ToCharArray();
            try
            {
                venda = db.LocalizarUmaVenda(pedido);
                if (venda == null)
                {
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    return;
                }
                itens = db.ListarItens(pedido);
                if (itens == null)
                {
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    return;
                }
                cliente = db.LocalizarUmCliente(venda.Cliente);
                if (cliente == null)
                {
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    return;
                }
                empresa = db.RetornarEmpresa(filial);
                if (empresa == null)
                {
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                    Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                }
                pagamentos = db.ListarPagamentos(pedido);
                p = "".PadLeft(larg, '-') + "\n";
                p = p + "Pedido No. " + pedido.ToString() + "\n";
                // At 32 columns the 16-character date gets 16 leading spaces from ADireita.
                p = p + ADireita(DateTime.Now.ToString("dd/MM/yyyy HH:mm"), larg) + "\n";
                if (empresa != null)
                {
                    p = p + NoCentro(empresa.Fantasia, larg) + "\n";
                    p = p + NoCentro(empresa.Nome, larg) + "\n";
                    p = p + NoCentro(empresa.Logradouro + ", " + empresa.Numero, larg) + "\n";
                    p = p + NoCentro(empresa.Complemento + " - " + empresa.Bairro, larg) + "\n";
                    p = p + NoCentro(empresa.Cidade + " - " + empresa.UF, larg) + "\n";
                    p = p + NoCentro("Fones: " + empresa.Fones, larg) + "\n";
                }
                else
                {
                    p = p + "\n";
                }
                // Seller code padded to three digits, as on the wide receipt.
                p = p + ADireita("Vendedor: " + vendedor.ToString("000"), larg) + "\n";
                if (cliente.Fantasia.Trim() == "")
                {
                    cliente.Fantasia = cliente.Nome;
                }
                p = p + "".PadLeft(larg, '-') + "\n";
                p = p + "CLIENTE" + "\n";
                p = p + "     " + AEsquerda(cliente.Fantasia, larg) + "\n";
                // Unlike the wide layout, address, district, phone and e-mail lines always print,
                // so empty fields show as bare labels and separators.
                p = p + "     " + AEsquerda(cliente.Logradouro + ", " + cliente.Numero, larg) + "\n";
                p = p + "     " + AEsquerda(cliente.Bairro, larg) + "\n" + "     " + cliente.Cidade + " - " + cliente.UF + "\n";
                p = p + "     Fones: " + cliente.Fone1 + " - " + cliente.Fone2 + "\n";
                p = p + "     E-Mail: " + cliente.EMail + "\n";
                p = p + "".PadLeft(larg, '-') + "\n";
                // "Cod Desc " is 9 characters, leaving 23 columns for the heading. The
                // 17-character "Qtd x Unt = Total" therefore gets 6 leading spaces.
                p = p + "Cod Desc " + ADireita("Qtd x Unt = Total", larg - 9) + "\n";
                p = p + "".PadLeft(larg, '-') + "\n";

                for (i = 0; i <= itens.Count - 1; i++)
                {
                    prod = db.LocalizarUmProduto(itens[i].Produto);
                    if (prod == null)
                    {
                        Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                        Toast.MakeText(contexto, db.resultado, ToastLength.Short).Show();
                        return;
                    }
                    p = p + AEsquerda(string.Format("{0:000}", itens[i].Produto) + " " + itens[i].Descricao, larg) + "\n";
                    // At 32 columns a long "qty x unit = total" string keeps only its last 32
                    // characters, so large amounts lose their leading digits first.
                    p = p + ADireita(string.Format("{0:N3}", itens[i].Qtde) + " x " + string.Format("{0:N2}", itens[i].Unitario) + " = " + string.Format("{0:N2}", itens[i].Total), larg) + "\n";
                }
                p = p + "".PadLeft(larg, '-') + "\n";
                p = p + ADireita("Total Produtos: " + string.Format("{0:N2}", venda.VlrMerc), larg) + "\n";
                p = p + ADireita("Valor Frete:    " + string.Format("{0:N2}", venda.VlrFrete), larg) + "\n";
                p = p + ADireita("Valor Desconto: " + string.Format("{0:N2}", venda.VlrDesconto), larg) + "\n";
                p = p + ADireita("Total Geral:    " + string.Format("{0:N2}", venda.VlrTotal), larg) + "\n";
                p = p + "\n";
                p = p + "".PadLeft(larg, '-') + "\n";
                p = p + "Forma de Pagamento" + "\n";
                if (pagamentos.Count > 0)
                {
                    for (i = 0; i < pagamentos.Count; i++)
                    {
                        crt = db.LocalizarUmaCarteira(pagamentos[i].carteira);
                        if (pagamentos[i].parcelas.Trim() == "")
                        {
                            p = p + ADireita(crt.Descricao.Trim() + " R$ " + pagamentos[i].valor.ToString("##,##0.00"), larg) + "\n";
                        }
                        else
                        {
                            p = p + ADireita(crt.Descricao.Trim() + " R$ " + pagamentos[i].valor.ToString("##,##0.00"), larg) + "\n";
                            // Same installment XML as on the wide receipt: one line per <par>,
                            // showing its due date and value.
                            xmldados.LoadXml(pagamentos[i].parcelas);
                            for (j = 0; j < xmldados.GetElementsByTagName("par").Count; j++)
                            {
                                xpar.LoadXml(xmldados.GetElementsByTagName("par").Item(j).OuterXml);
                                t = " -" + xpar.GetElementsByTagName("vencto").Item(0).InnerText.Trim() + " R$ " +
                                    xpar.GetElementsByTagName("valor").Item(0).InnerText.Trim();
                                p = p + ADireita(t, larg) + "\n";
                            }
                        }
                    }
                }
                else
                {
                    p = p + Justificar(venda.FormaPagto, larg);
                }
                p = p + "".PadLeft(larg, '-') + "\n";
                p = p + "Observacoes" + "\n";
                p = p + Justificar(venda.Obs, larg);
                p = p + "".PadLeft(larg, '-') + "\n" + "\n" + "\n";

                // At width 32 the signature text is "(a)" plus 20 underscores, 23 characters, with
                // 4 spaces before it.
                p = p + NoCentro("(a)" + new string('_', larg - 12), larg) + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n";


                PrintToBT print = new PrintToBT();
                print.endereco = DispSelecionado;
                linhas = p.Split(delimiter);
                print.mensagem = p;
                print.Imprimir(contexto);
            }
            catch (Exception ex)
            {
                Toast.MakeText(contexto, "Imprimir: " + ex.Message, ToastLength.Short).Show();
                Toast.MakeText(contexto, "Imprimir: " + ex.Message, ToastLength.Short).Show();
                return;
            }

        }

        /// <summary>
        /// Works out how much of a product can still be sold. It takes the warehouse balance
        /// (entries minus exits), subtracts the quantities held in budgets not marked "F", and
        /// subtracts what this device has sold locally. Example: balance 100, open budgets 20 and
        /// local sales 5 give 75. It returns -1 when no branch is set or an exception occurs. It
        /// returns 0 with erro set when an API step fails, so check erro to tell that apart from a
        /// real zero.
        /// </summary>
        public static double QtdeDisponivel(Context contexto, long produto)
        {
            // Local branch number read from preferences; the static filial field is not used here.
            long filial = 0;
            string servidor = "";
            string usuario = "";
            string senha = "";
            string esquema = "";
            long porta = 3306;
            string comando = "";
            MySqlConnection conn = null;
            string stringdeconexao;
            DataTable dt = null;
            double qtde = 0;
            double parcial = 0;
            double vendido = 0;
            MySqlDataAdapter cmd;
            var db = new MeuDB();
            string envio = "";
            double alterada = 0;
            try
            {
                // Cleared at the start so any message left in erro after the call comes from this
                // run.
                publico.erro = "";
                config = PreferenceManager.GetDefaultSharedPreferences(contexto);
                filial = config.GetLong("filial", 0);
                if (filial == 0)
                {
                    Toast.MakeText(contexto, "Disponivel: Filial não definida...", ToastLength.Short).Show();
                    Toast.MakeText(contexto, "Disponivel: Filial não definida...", ToastLength.Short).Show();
                    return -1;
                }

                // Also points serv.servidor at the chosen host, so the API path below and later
                // AcessarApi calls use it.
                if (remoto)
                {
                    servidor = config.GetString("servremoto", "");
                    serv.servidor = config.GetString("servremoto", "");
                }
                else
                {
                    servidor = config.GetString("servidor", "");
                    serv.servidor = config.GetString("servidor", "");
                }
                // The product id is concatenated into the SQL text. produto is a long, so it is
                // written as plain digits.
                comando = "SELECT SUM(QtdeEntrada - QtdeSaida) AS Saldo FROM movtoprodutos WHERE ((CodProduto = " + produto + "));";
                // Direct path: the connection settings come from the same preferences, with port
                // 3306 as the default when "porta" is not set.
                if (!apiready)
                {
                    usuario = config.GetString("user", "");
                    senha = config.GetString("senha", "");
                    esquema = config.GetString("esquema", "");
                    porta = config.GetLong("porta", 3306);
                    stringdeconexao = $"Server = {servidor}; Port = {porta}; database = {esquema}; User Id = {usuario}; Password = {senha}; charset = utf8";
                    conn = new MySqlConnection(stringdeconexao);
                    conn.Open();
                    cmd = new MySqlDataAdapter(comando, conn);
                    dt = new DataTable();
                    cmd.Fill(dt);
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                }
                if (apiready)
                {
                    envio = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + TextoTo64(comando) + "\", \"nomebd\" : \"" + nomebd.Trim() + "\" }";
                    // Wait() has no timeout here. It blocks until AcessarApi returns, limited only
                    // by the HttpClient timeout.
                    Task.Run(() => result = AcessarApi(envio, contexto).Result).Wait();
                    if (!result)
                    {
                        erro = "Checar Estoque(1): Erro api...";
                        return 0;
                    }
                    if (dados.erro.Trim() != "")
                    {
                        erro = "Checar Estoque(2): API: " + dados.erro;
                        return 0;
                    }
                    dt = MontarTabela(TextoFrom64(dados.xsd), TextoFrom64(dados.xml), contexto);
                    if (dt == null)
                    {
                        erro = "Checar Estoque(3): " + erro;
                        return 0;

                    }
                    GC.Collect();
                }
                // An empty result leaves alterada at 0. A NULL sum, when the product has no
                // movements, fails double.Parse and also becomes 0. Negative balances are raised
                // to 0.
                if (dt.Rows.Count < 1)
                {
                    parcial = 0;
                }
                else
                {
                    try
                    {
                        alterada = double.Parse(dt.Rows[0][0].ToString());
                    }
                    catch (Exception ex)
                    {
                        alterada = 0;
                    }
                    if (alterada < 0)
                    {
                        alterada = 0;
                    }
                }
                dt.Dispose();
                // Second figure: the quantity of this product in budgets whose Realizado is not
                // "F".
                comando = "SELECT SUM(Qtde) AS Saldo FROM orcamentositens i INNER JOIN orcamentos o ON i.Orcamento = o.Orcamento WHERE ((o.Realizado <> 'F') AND (i.Produto = " + produto + "));";
                if (!apiready)
                {
                    cmd = new MySqlDataAdapter(comando, conn);
                    dt = new DataTable();
                    cmd.Fill(dt);
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                }
                if (apiready)
                {
                    envio = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + TextoTo64(comando) + "\", \"nomebd\" : \"" + nomebd.Trim() + "\" }";
                    Task.Run(() => result = AcessarApi(envio, contexto).Result).Wait();
                    if (!result)
                    {
                        erro = "Checar Estoque(A): Erro api...";
                        return 0;
                    }
                    if (dados.erro.Trim() != "")
                    {
                        erro = "Checar Estoque(B): API: " + dados.erro;
                        return 0;
                    }
                    dt = MontarTabela(TextoFrom64(dados.xsd), TextoFrom64(dados.xml), contexto);
                    if (dt == null)
                    {
                        erro = "Checar Estoque(C): " + erro;
                        return 0;

                    }
                    GC.Collect();
                }
                if (dt.Rows.Count < 1)
                {
                    parcial = 0;
                }
                else
                {
                    try
                    {
                        // Same parsing rule as for the balance: a NULL sum or unparsable text
                        // counts as 0, and negatives become 0.
                        parcial = double.Parse(dt.Rows[0][0].ToString());
                    }
                    catch (Exception ex)
                    {
                        parcial = 0;
                    }
                    if (parcial < 0)
                    {
                        parcial = 0;
                    }
                }
                dt.Dispose();
                // The third figure comes from the local database through MeuDB. Each item's
                // quantity is multiplied by its unit factor, so 2 boxes with factor 12 count as
                // 24.
                comando = "SELECT SUM(i.Qtde * i.fator) AS vendido FROM VendasItens i INNER JOIN Vendas v ON i.IdVenda = v.IdVenda WHERE ((i.Produto = " + produto + "));";
                vendido = db.RetornarDouble(comando);
                if (vendido < 0)
                    vendido = 0;
                // Stored before the subtraction so callers can show the local sales separately.
                publico.vendido = vendido;
                // Each part was raised to at least 0 above, but the difference itself can be
                // negative when commitments exceed the balance.
                qtde = alterada - parcial - vendido;
                return qtde;
            }
            catch (Exception ex)
            {
                Toast.MakeText(contexto, "Disponivel: " + ex.Message, ToastLength.Short).Show();
                Toast.MakeText(contexto, "Disponivel: " + ex.Message, ToastLength.Short).Show();
                return -1;
            }
        }


        /// <summary>
        /// Formats the first of several slash-separated phone numbers by its digit count. 8 digits
        /// give "1234-5678", 9 give "12345-6789", 10 give "(12)3456-7890" and 11 give
        /// "(12)34567-8901". Any other length, including text that still has punctuation, returns
        /// "". The input must already be digits only; LimparNumeros can strip the usual separators
        /// first.
        /// </summary>
        public static string FormataFone(string fone)
        {
            string[] lista;
            string f = "";
            string a = "";
            try
            {
                // With a slash, only the part before the first slash is formatted.
                // "12345678/87654321" gives "1234-5678".
                if (fone.IndexOf("/") != -1)
                {
                    lista = fone.Split('/');
                    a = lista[0].Trim();
                }
                else
                {
                    a = fone;
                }
                a = a.Trim();
                switch (a.Length)
                {
                    case 8:
                        f = a.Substring(0, 4) + "-" + a.Substring(4, 4);
                        break;
                    case 9:
                        f = a.Substring(0, 5) + "-" + a.Substring(5, 4);
                        break;
                    case 10:
                        // Ten digits are read as a two-digit area code plus an eight-digit number;
                        // eleven digits put the extra digit in the first block.
                        f = "(" + a.Substring(0, 2) + ")" + a.Substring(2, 4) + "-" + a.Substring(6, 4);
                        break;
                    case 11:
                        f = "(" + a.Substring(0, 2) + ")" + a.Substring(2, 5) + "-" + a.Substring(7, 4);
                        break;
                    default:
                        f = "";
                        break;
                }
                return f;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Formats a CNPJ as "NN.NNN.NNN/NNNN-NN" after left-padding the number to 14 digits, so
        /// "123" gives "00.000.000/0001-23". Text that passes IsNumeric but is already punctuated,
        /// like a formatted CNPJ, makes Double.Parse throw and returns "". Any non-numeric text
        /// also returns "".
        /// </summary>
        public static string FormataCNPJ(string cnpj)
        {
            string f = "";
            string i = "";
            try
            {
                i = cnpj.Trim();
                if (!IsNumeric(i))
                    return "";
                // The trip through double drops leading zeros, and the 14-digit mask adds them
                // back. A double holds 14-digit integers exactly.
                i = Double.Parse(i).ToString("00000000000000");
                f = i.Substring(0, 2) + "." + i.Substring(2, 3) + "."
                    + i.Substring(5, 3) + "/" + i.Substring(8, 4) + "-"
                    + i.Substring(12, 2);
                return f;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Same approach as FormataCNPJ with an 11-digit mask "NNN.NNN.NNN-NN", so "123" gives
        /// "000.000.001-23". Punctuated input returns "".
        /// </summary>
        public static string FormataCPF(string cpf)
        {
            string f = "";
            string i = "";
            try
            {
                i = cpf.Trim();
                if (!IsNumeric(i))
                    return "";
                i = Double.Parse(i).ToString("00000000000");
                f = i.Substring(0, 3) + "." + i.Substring(3, 3) + "."
                    + i.Substring(6, 3) + "-" + i.Substring(9, 2);
                return f;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// A loose character check, not a number parse. It returns true when the trimmed text is
        /// not empty and every character is a digit or one of . , / - +. So "12/3-4" and even "-"
        /// pass, while "a1" fails. Blank text returns false, and a null text is caught as false.
        /// </summary>
        public static bool IsNumeric(string texto)
        {
            string permitido = "0123456789.,/-+";
            int i = 0;
            int c = 0;
            string t;
            bool ok = false;
            try
            {
                t = texto.Trim();
                if (t.Trim() == "")
                    return false;
                for (i = 0; i < t.Length; ++i)
                {
                    ok = false;
                    for (c = 0; c < permitido.Length; ++c)
                    {
                        // Compares one character at a time with each allowed character; a single
                        // character outside the set ends the check with false.
                        if (t.Substring(i, 1) == permitido.Substring(c, 1))
                            ok = true;
                    }
                    if (ok == false)
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Canvas version of the text Justificar. It wraps words to fit largura pixels as measured
        /// by tinta, draws each line at x starting from baseline linha, and returns the total
        /// height used, one TextSize per line. Example: TextSize 8 and three lines drawn returns
        /// 24, which callers add to their running y. It returns 0 if anything throws.
        /// </summary>
        public static int Justificar(string texto, Android.Graphics.Canvas cv, int largura, int x, int linha, Android.Graphics.Paint tinta)
        {
            string[] lst;
            int c = 0;
            int tl = 0;
            string t2 = "";
            string saida = "";
            int tam = 0;
            int ha = 0;
            try
            {
                // The line step is the font size truncated to int, so a 6.5-point paint advances 6
                // points per line.
                ha = (int)tinta.TextSize;
                lst = texto.Split(' ');
                for (c = 0; c < lst.Length; ++c)
                {
                    t2 = t2 + lst[c].Trim() + " ";
                    tam = (int)tinta.MeasureText(t2);
                    // On overflow, the text that still fit (saida) is drawn, not t2, and the
                    // current word opens the next line.
                    if (tam > largura)
                    {
                        cv.DrawText(saida, x, linha + tl, tinta);
                        t2 = lst[c].Trim() + " ";
                        tl = tl + ha;
                        saida = t2;
                    }
                    else
                    {
                        saida = t2;
                    }
                }
                // Draws the remaining words. Blank input draws nothing and returns 0.
                if (t2.Trim() != "")
                {
                    cv.DrawText(t2, x, linha + tl, tinta);
                    tl = tl + ha;
                }
                return tl;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Width in pixels of texto in tinta's font and size, truncated to int. Centralizar and
        /// Direita build their offsets on it.
        /// </summary>
        public static int TamanhoTxt(string texto, Android.Graphics.Paint tinta)
        {
            int tam = 0;
            tam = (int)tinta.MeasureText(texto);
            return tam;
        }

        /// <summary>
        /// Returns the x offset that centers texto in a box of largura pixels, or 555 pixels when
        /// no width is given. Text wider than the box gets offset 0. Example: text 100 pixels wide
        /// in a 545-pixel box gives (545-100)/2 = 222. Callers add the offset to the box's left
        /// edge.
        /// </summary>
        public static int Centralizar(string texto, Android.Graphics.Paint tinta, int largura = 0)
        {
            int tam = 0;
            int agora = 0;
            tam = TamanhoTxt(texto, tinta);
            if (largura == 0)
                agora = 555;
            else
                agora = largura;
            if (tam > agora)
                tam = 0;
            else
                tam = (agora - tam) / 2;
            return tam;
        }

        /// <summary>
        /// Returns the x offset that right-aligns texto in largura pixels, or 555 when largura is
        /// 0. The offset is the box width minus the text width, or 0 when the text is wider.
        /// Example: text 20 pixels wide in a 43-pixel cell gives 23.
        /// </summary>
        public static int Direita(string texto, Android.Graphics.Paint tinta, int largura = 0)
        {
            int tam = 0;
            int agora = 0;
            agora = largura;
            tam = TamanhoTxt(texto, tinta);
            if (agora == 0)
                agora = 555;
            if (tam > agora)
                tam = 0;
            else
                tam = agora - tam;
            return tam;
        }

        /// <summary>
        /// Decodes a base64 image with funcoes.B64ToImagem and scales it to a thumbnail that keeps
        /// its aspect ratio. Portrait images get height 73 and width 73×w/h; all others get width
        /// 120 and height 120×h/w. Example: 200×400 gives 36×73 (36.5 rounds to even), and 400×200
        /// gives 120×60. It returns null when decoding or scaling fails.
        /// </summary>
        private static Android.Graphics.Bitmap AlterarImagem(string imagem)
        {
            Android.Graphics.Bitmap img;
            float fator;
            int ha;
            int la;
            float af;
            float lf;
            funcoes f = new funcoes();
            try
            {
                img = f.B64ToImagem(imagem);
                // Taller-than-wide images are fitted by height; square and landscape images are
                // fitted by width.
                if (img.Height > img.Width)
                {
                    la = 73;
                    ha = 73;
                    af = Convert.ToSingle(img.Height);
                    lf = Convert.ToSingle(img.Width);
                    fator = lf / af;
                    af = Convert.ToSingle(la) * fator;
                    la = Convert.ToInt16(af);
                }
                else
                {
                    la = 120;
                    af = Convert.ToSingle(img.Height);
                    lf = Convert.ToSingle(img.Width);
                    fator = af / lf;
                    af = Convert.ToSingle(la) * fator;
                    ha = Convert.ToInt16(af);
                }

                return Bitmap.CreateScaledBitmap(img, la, ha, true);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens the system share sheet for a file path through Xamarin.Essentials. Because it is
        /// async void, callers cannot await it, and any exception does not come back to them.
        /// Contrato calls it right after writing the PDF.
        /// </summary>
        public static async void Compartilhar(string arquivo)
        {
            await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
            {
                Title = "Compartilhar Arquivo..",
                File = new ShareFile(arquivo)
            });
        }

        /// <summary>
        /// Shows a one-button warning dialog and returns immediately. The builder and dialog live
        /// in the static alerta and dialogo fields, so the OK handler disposes whichever dialog
        /// those fields point to when it is clicked.
        /// </summary>
        public static void Alerta(Context contexto, string msg)
        {

            try
            {
                alerta = new AlertDialog.Builder(contexto);
                alerta.SetTitle("AVISO!!");
                alerta.SetMessage(msg);
                alerta.SetPositiveButton(" OK ", (senderAlert, args) =>
                {
                    dialogo.Dispose();
                    alerta.Dispose();
                    GC.Collect();
                });
                dialogo = alerta.Create();
                dialogo.Show();
            }
            catch (Exception ex)
            {
                erro = ex.Message;

            }
        }

        /// <summary>
        /// Two-button version of Alerta: it shows msg with the ok and cancel labels and returns at
        /// once. The chosen label is written to retdialogo only when a button is pressed, so the
        /// answer must be read from a later event. Clear retdialogo before calling to tell a new
        /// answer from an old one.
        /// </summary>
        public static void ShowDialogo(Context contexto, string msg, string ok, string cancel)
        {

            try
            {
                alerta = new AlertDialog.Builder(contexto);
                alerta.SetTitle("AVISO!!");
                alerta.SetMessage(msg);
                alerta.SetPositiveButton(ok, (senderAlert, args) =>
                {
                    // Stores the label text itself, so callers compare retdialogo with the same
                    // strings they passed in.
                    retdialogo = ok;
                    dialogo.Dispose();
                    alerta.Dispose();
                    GC.Collect();
                }
                );
                alerta.SetNegativeButton(cancel, (senderAlert, args) =>
                {
                    retdialogo = cancel;
                    dialogo.Dispose();
                    alerta.Dispose();
                    GC.Collect();
                }
                );
                dialogo = alerta.Create();
                dialogo.Show();
            }
            catch (Exception ex)
            {
                erro = ex.Message;

            }
        }

        /// <summary>
        /// Builds a three-page A4 contract PDF (595×842 points) for an order and shares it. Page 1
        /// holds the parties, billing, item prices, commercial terms, site address and signatures,
        /// drawn as labeled boxes at fixed coordinates. Pages 2 and 3 hold the fixed clauses,
        /// wrapped with the canvas Justificar. If the order, its items, the customer or the branch
        /// is missing, erro is set from db.resultado and no file is written. The contract record
        /// and the second party are optional.
        /// </summary>
        public static void Contrato(long pedido, long filial)
        {
            // One Paint per font size and weight, from tinta1 (16, bold) down to tintaph (6,
            // regular). bordas has the Stroke style, so rectangles are drawn as outlines only.
            Paint bordas = new Paint();
            bordas.Color = Android.Graphics.Color.Black;
            bordas.TextSize = 8;
            bordas.SetStyle(Paint.Style.Stroke);
            Paint tinta1 = new Paint();
            tinta1.Color = Android.Graphics.Color.Black;
            tinta1.TextSize = 16;
            tinta1.SetTypeface(Android.Graphics.Typeface.DefaultBold);
            Paint tinta2 = new Paint();
            tinta2.Color = Android.Graphics.Color.Black;
            tinta2.TextSize = 14;
            tinta2.SetTypeface(Android.Graphics.Typeface.DefaultBold);
            Paint tinta3 = new Paint();
            tinta3.Color = Android.Graphics.Color.Black;
            tinta3.TextSize = 12;
            tinta3.SetTypeface(Android.Graphics.Typeface.DefaultBold);
            Paint tintat = new Paint();
            tintat.Color = Android.Graphics.Color.Black;
            tintat.TextSize = 10;
            tintat.SetTypeface(Android.Graphics.Typeface.DefaultBold);
            Paint tintap = new Paint();
            tintap.Color = Android.Graphics.Color.Black;
            tintap.TextSize = 10;
            tintap.SetTypeface(Android.Graphics.Typeface.Default);
            Paint tintadt = new Paint();
            tintadt.Color = Android.Graphics.Color.Black;
            tintadt.TextSize = 9;
            tintadt.SetTypeface(Android.Graphics.Typeface.DefaultBold);
            Paint tintadp = new Paint();
            tintadp.Color = Android.Graphics.Color.Black;
            tintadp.TextSize = 9;
            tintadp.SetTypeface(Android.Graphics.Typeface.Default);
            Paint tintapt = new Paint();
            tintapt.Color = Android.Graphics.Color.Black;
            tintapt.TextSize = 8;
            tintapt.SetTypeface(Android.Graphics.Typeface.DefaultBold);
            Paint tintapp = new Paint();
            tintapp.Color = Android.Graphics.Color.Black;
            tintapp.TextSize = 8;
            tintapp.SetTypeface(Android.Graphics.Typeface.Default);
            Paint tintatt = new Paint();
            tintatt.Color = Android.Graphics.Color.Black;
            tintatt.TextSize = 7;
            tintatt.SetTypeface(Android.Graphics.Typeface.DefaultBold);
            Paint tintatp = new Paint();
            tintatp.Color = Android.Graphics.Color.Black;
            tintatp.TextSize = 7;
            tintatp.SetTypeface(Android.Graphics.Typeface.Default);
            Paint tintapth = new Paint();
            tintapth.Color = Android.Graphics.Color.Black;
            tintapth.TextSize = 6.5f;
            tintapth.SetTypeface(Android.Graphics.Typeface.DefaultBold);
            Paint tintaph = new Paint();
            tintaph.Color = Android.Graphics.Color.Black;
            tintaph.TextSize = 6f;
            tintaph.SetTypeface(Android.Graphics.Typeface.Default);
            int loop = 0;

            PdfDocument document = new PdfDocument();
            PdfDocument.PageInfo pi;
            PdfDocument.Page pg1 = null;
            string final = "";
            string rest = "";
            Vendas ven;
            Clientes cli;
            Clientes cCliente2 = null;
            Empresa empresa;
            Obras obra;
            List<VendasItens> itens;
            List<Pagamentos> pagamentos;
            contratos dCnt = null;
            int cpag = 0;
            // Left margin and starting baseline. iniy is a running y: every block adds its height
            // so the next block starts below it.
            float inix = 20;
            float iniy = 20;
            var db = new MeuDB();
            string fim = "";
            try
            {
                ven = db.LocalizarUmaVenda(pedido);
                if (ven == null)
                {
                    erro = db.resultado;
                    return;
                }
                // The contract record may be absent, and every later use checks dCnt for null. The
                // second contracting party is looked up only when contratante2 is nonzero.
                dCnt = db.LocalizarUmContrato(pedido);
                if (dCnt != null)
                {
                    if (dCnt.contratante2 != 0)
                    {
                        cCliente2 = db.LocalizarUmCliente(dCnt.contratante2);
                    }
                }
                itens = db.ListarItens(pedido);
                if (itens == null)
                {
                    erro = db.resultado;
                    return;
                }
                cli = db.LocalizarUmCliente(ven.Cliente);
                if (cli == null)
                {
                    erro = db.resultado;
                    return;
                }
                empresa = db.RetornarEmpresa(filial);
                if (empresa == null)
                {
                    erro = db.resultado;
                    return;
                }
                pagamentos = db.ListarPagamentos(pedido);
                // An Obra of 0 means no construction site. The site address block then falls back
                // to the customer's own address.
                if (ven.Obra != 0)
                {
                    obra = db.LocalizarUmaObra(ven.Obra);
                }
                else
                {
                    obra = null;
                }
                cpag = 0;
                // Page numbers are cpag + 1, so this first page is numbered 1.
                pi = new PdfDocument.PageInfo.Builder(595, 842, cpag + 1).Create();
                pg1 = document.StartPage(pi);
                pg1.Canvas.Density = 72;
                // Page 1 is squeezed to 95% of its height so its content fits. The coordinates
                // below are in unscaled units.
                pg1.Canvas.Scale(1, 0.95f);
                rest = empresa.Fantasia.Trim().ToUpper();
                // The contract number, padded to six digits, is added to the header only when a
                // contract record exists.
                if(dCnt != null)
                {
                    rest += "      CONTRATO: " + dCnt.contrato.ToString("000000");
                }
                // Offsets in this method come from Centralizar or Direita against explicit box
                // widths (545 for full width) and are added to the left margin inix.
                pg1.Canvas.DrawText(rest, inix + publico.Centralizar(rest, tinta3, 545), iniy, tinta3);
                iniy = iniy + 12;
                rest = "CONTRATO de (SUB)EMPREITADA DE CONST. CIVIL COM FORNECIMENTO DE MATERIAIS.";
                pg1.Canvas.DrawText(rest, inix + publico.Centralizar(rest, tintat, 545), iniy, tintat);
                iniy = iniy + 12;
                // #empresa#, #cnpj# and #endereco# are placeholders, replaced with the branch's
                // name, formatted CNPJ and address before the paragraph is wrapped.
                rest = "A #empresa#, através de uma de suas unidades inscritas no CNPJ sob número #cnpj#, estabelecida em #endereco#, doravante designada CONTRATADA, e os CONTRATANTES abaixo nomeados nos itens 1 e 2, celebram contrato de Prestação de Serviços, mediante as cláusulas e condições estabelecidas nos campos abaixo.";
                rest = rest.Replace("#empresa#", empresa.Nome.Trim());
                // The complement may be empty, so the trailing space is trimmed before district,
                // city and state are added.
                fim = empresa.Logradouro.Trim() + ", " + empresa.Numero.Trim() + " " + empresa.Complemento.Trim();
                fim = fim.Trim();
                fim = fim + ", " + empresa.Bairro.Trim() + ", " + empresa.Cidade.Trim() + ", " + empresa.UF.Trim();
                rest = rest.Replace("#endereco#", fim);
                fim = publico.FormataCNPJ(empresa.CNPJ);
                rest = rest.Replace("#cnpj#", fim);
                // Justificar returns the wrapped height, so the paragraph's length decides where
                // the parties block starts. Two extra points of spacing follow.
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 545, (int)inix, (int)iniy, tintapp) + 2;
                if (cli.Fantasia.Trim() == "")
                {
                    cli.Fantasia = cli.Nome;
                }
                pg1.Canvas.DrawText("1.CONTRATANTE 1", inix, iniy, tintapt);
                iniy = iniy + 2;
                // Each field row is a 20-point box with the label baseline 7 points down and the
                // value baseline 17 points down inside it.
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Razão Social/Nome", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Data Nascimento", inix + 445, iniy + 7, tintatt);
                pg1.Canvas.DrawText(cli.Fantasia.Trim(), inix + 1, iniy + 17, tintapp);
                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("CPF/CNPJ", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Insc.Est./RG", inix + 185, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Insc.Municipal", inix + 365, iniy + 7, tintatt);
                // Fewer than 12 characters is treated as a personal CPF, otherwise as a company
                // CNPJ. For example, an 11-digit number is formatted as a CPF.
                if (cli.CNPJ.Trim().Length < 12)
                {
                    rest = publico.FormataCPF(cli.CNPJ.Trim());
                }
                else
                {
                    rest = publico.FormataCNPJ(cli.CNPJ.Trim());
                }
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 17, tintapp);

                pg1.Canvas.DrawText(cli.IE.Trim(), inix + 185, iniy + 17, tintapp);

                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Endereço", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Bairro", inix + 355, iniy + 7, tintatt);
                rest = cli.Logradouro.Trim() + ", " + cli.Numero.Trim() + " " + cli.Complemento.Trim();
                rest = rest.Trim();
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 17, tintapp);
                pg1.Canvas.DrawText(cli.Bairro.Trim(), inix + 355, iniy + 17, tintapp);

                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Município", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("UF", inix + 295, iniy + 7, tintatt);
                pg1.Canvas.DrawText("CEP", inix + 345, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Telefone", inix + 445, iniy + 7, tintatt);
                pg1.Canvas.DrawText(cli.Cidade.Trim(), inix + 1, iniy + 17, tintapp);
                pg1.Canvas.DrawText(cli.UF.Trim(), inix + 295, iniy + 17, tintapp);
                // CEP is numeric and padded to 8 digits, so 1234567 prints as 01234567.
                rest = cli.CEP.ToString("00000000");
                pg1.Canvas.DrawText(rest, inix + 345, iniy + 17, tintapp);
                rest = publico.FormataFone(cli.Fone1.Trim());
                pg1.Canvas.DrawText(rest, inix + 445, iniy + 17, tintapp);

                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("E-Mail", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Contrato", inix + 345, iniy + 7, tintatt);
                pg1.Canvas.DrawText("FAX", inix + 445, iniy + 7, tintatt);
                pg1.Canvas.DrawText(cli.EMail.Trim(), inix + 1, iniy + 17, tintapp);
                // The "Contrato" cell shows the site's contract reference, so it stays empty when
                // the order has no site.
                if (obra != null)
                {
                    pg1.Canvas.DrawText(obra.contrato.Trim(), inix + 345, iniy + 17, tintapp);
                }
                if (cli.Fone2.Trim() != "")
                {
                    rest = publico.FormataFone(cli.Fone2.Trim());
                    pg1.Canvas.DrawText(rest, inix + 445, iniy + 17, tintapp);
                }
                // A 32-point step leaves a 12-point gap after the last box before the next
                // section's title.
                iniy = iniy + 32;

                pg1.Canvas.DrawText("2.CONTRATANTE 2", inix, iniy, tintapt);
                iniy = iniy + 2;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Razão Social/Nome", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Data Nascimento", inix + 445, iniy + 7, tintatt);
                // The second party's boxes are always drawn; their values are filled in only when
                // a contratante2 record was found.
                if (cCliente2 != null)
                { 
                    pg1.Canvas.DrawText(cCliente2.Nome.Trim(), inix + 1, iniy + 17, tintadp);
                }
                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("CPF/CNPJ", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Insc.Est./RG", inix + 185, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Insc.Municipal", inix + 365, iniy + 7, tintatt);
                if (cCliente2 != null)
                {
                    if (cCliente2.CNPJ.Trim().Length < 12)
                    {
                        rest = publico.FormataCPF(cCliente2.CNPJ.Trim());
                    }
                    else
                    {
                        rest = publico.FormataCNPJ(cCliente2.CNPJ.Trim());
                    }
                    pg1.Canvas.DrawText(rest, inix + 1, iniy + 17, tintadp);

                    pg1.Canvas.DrawText(cCliente2.IE.Trim(), inix + 185, iniy + 17, tintadp);
                }
                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Endereço", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Bairro", inix + 355, iniy + 7, tintatt);
                if (cCliente2 != null)
                {
                    rest = cCliente2.Logradouro.Trim() + ", " + cCliente2.Numero.Trim() + " " + cCliente2.Complemento.Trim();
                    rest = rest.Trim();
                    pg1.Canvas.DrawText(rest, inix + 1, iniy + 17, tintadp);
                    pg1.Canvas.DrawText(cCliente2.Bairro.Trim(), inix + 355, iniy + 17, tintadp);
                }
                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Município", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("UF", inix + 295, iniy + 7, tintatt);
                pg1.Canvas.DrawText("CEP", inix + 345, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Telefone", inix + 445, iniy + 7, tintatt);
                if (cCliente2 != null)
                {
                    pg1.Canvas.DrawText(cCliente2.Cidade.Trim(), inix + 1, iniy + 17, tintadp);
                    pg1.Canvas.DrawText(cCliente2.UF.Trim(), inix + 295, iniy + 17, tintadp);
                    rest = cCliente2.CEP.ToString("00000000");
                    pg1.Canvas.DrawText(rest, inix + 345, iniy + 17, tintadp);
                    rest = publico.FormataFone(cCliente2.Fone1.Trim());
                    pg1.Canvas.DrawText(rest, inix + 445, iniy + 17, tintadp);
                }
                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("E-Mail", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Contrato", inix + 345, iniy + 7, tintatt);
                pg1.Canvas.DrawText("FAX", inix + 445, iniy + 7, tintatt);
                if (cCliente2 != null)
                {
                    pg1.Canvas.DrawText(cCliente2.EMail.Trim(), inix + 1, iniy + 17, tintadp);
                    if (obra != null)
                    {
                        pg1.Canvas.DrawText(obra.contrato.Trim(), inix + 345, iniy + 17, tintadp);
                    }
                    if (cCliente2.Fone2.Trim() != "")
                    {
                        rest = publico.FormataFone(cCliente2.Fone2.Trim());
                        pg1.Canvas.DrawText(rest, inix + 445, iniy + 17, tintadp);
                    }
                }
                iniy = iniy + 32;

                // The billing boxes are drawn empty except for the payment terms, which come from
                // the order's free-text FormaPagto.
                pg1.Canvas.DrawText("3.COBRANÇA", inix, iniy, tintapt);

                iniy = iniy + 2;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Endereço", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Bairro", inix + 355, iniy + 7, tintatt);
                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Município", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("UF", inix + 295, iniy + 7, tintatt);
                pg1.Canvas.DrawText("CEP", inix + 345, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Telefone", inix + 445, iniy + 7, tintatt);
                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("E-Mail", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Contrato", inix + 345, iniy + 7, tintatt);
                pg1.Canvas.DrawText("FAX", inix + 445, iniy + 7, tintatt);

                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Forma Pagamento", inix + 1, iniy + 7, tintatt);
                rest = ven.FormaPagto.Trim();
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 17, tintadp);
                iniy = iniy + 32;

                pg1.Canvas.DrawText("4.ESPECIFICAÇÔES E VALORES UNITÁRIOS DOS SERVIÇOS", inix, iniy, tintapt);

                iniy = iniy + 2;
                // Item table columns, by left edge: code at 0, specification at 45, volume at 220,
                // sale price at 265, pump fee at 310, single fee at 355 and notes at 400, ending
                // at 545. Headings are centered in the 43-point cells.
                pg1.Canvas.DrawRect(inix, iniy, inix + 45, iniy + 20, bordas);
                pg1.Canvas.DrawRect(inix + 45, iniy, inix + 220, iniy + 20, bordas);
                pg1.Canvas.DrawRect(inix + 220, iniy, inix + 265, iniy + 20, bordas);
                pg1.Canvas.DrawRect(inix + 265, iniy, inix + 310, iniy + 20, bordas);
                pg1.Canvas.DrawRect(inix + 310, iniy, inix + 355, iniy + 20, bordas);
                pg1.Canvas.DrawRect(inix + 355, iniy, inix + 400, iniy + 20, bordas);
                pg1.Canvas.DrawRect(inix + 400, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Código", inix + 1 + Centralizar("Código", tintatt, 43), iniy + 7, tintatt);
                // The second heading line is centered using the width of "Código", so both lines
                // start at the same x.
                pg1.Canvas.DrawText("do Traço", inix + 1 + Centralizar("Código", tintatt, 43), iniy + 16, tintatt);
                pg1.Canvas.DrawText("Especificações do Concreto", inix + 46 + Centralizar("Especificações do Concreto", tintatt, 173), iniy + 7, tintatt);
                pg1.Canvas.DrawText("Volume", inix + 221 + Centralizar("Volume", tintatt, 43), iniy + 7, tintatt);
                pg1.Canvas.DrawText("(M3)", inix + 221 + Centralizar("(M3)", tintatt, 43), iniy + 16, tintatt);
                pg1.Canvas.DrawText("Preço de", inix + 266 + Centralizar("Preço de", tintapth, 43), iniy + 7, tintapth);
                pg1.Canvas.DrawText("Venda(M3)", inix + 266 + Centralizar("Venda(M3)", tintapth, 43), iniy + 16, tintapth);
                pg1.Canvas.DrawText("Taxa de", inix + 311 + Centralizar("Taxa de", tintapth, 43), iniy + 7, tintapth);
                pg1.Canvas.DrawText("Bomba(M3)", inix + 311 + Centralizar("Bomba(M3)", tintapth, 43), iniy + 16, tintapth);
                pg1.Canvas.DrawText("Taxa", inix + 356 + Centralizar("Taxa", tintapth, 43), iniy + 7, tintapth);
                pg1.Canvas.DrawText("Única(R$)", inix + 356 + Centralizar("Única(R$)", tintapth, 43), iniy + 16, tintapth);
                pg1.Canvas.DrawText("Observações", inix + 401 + Centralizar("Observacoes", tintatt, 143), iniy + 7, tintatt);
                iniy = iniy + 20;

                for (loop = 0; loop < itens.Count; ++loop)
                {
                    pg1.Canvas.DrawRect(inix, iniy, inix + 45, iniy + 20, bordas);
                    pg1.Canvas.DrawRect(inix + 45, iniy, inix + 220, iniy + 20, bordas);
                    pg1.Canvas.DrawRect(inix + 220, iniy, inix + 265, iniy + 20, bordas);
                    pg1.Canvas.DrawRect(inix + 265, iniy, inix + 310, iniy + 20, bordas);
                    pg1.Canvas.DrawRect(inix + 310, iniy, inix + 355, iniy + 20, bordas);
                    pg1.Canvas.DrawRect(inix + 355, iniy, inix + 400, iniy + 20, bordas);
                    pg1.Canvas.DrawRect(inix + 400, iniy, inix + 545, iniy + 20, bordas);
                    // Product codes are padded to six digits in the table, unlike the three-digit
                    // codes on the receipts.
                    rest = itens[loop].Produto.ToString("000000");
                    pg1.Canvas.DrawText(rest, inix + 1 + Centralizar(rest, tintatp, 43), iniy + 7, tintatp);
                    // Description and complement are padded with 50 spaces so both Substring calls
                    // always stay in range. The first 25 characters go on the first line and the
                    // next 25 on the second; anything past 50 is dropped. Example: a 30-character
                    // text prints 25 characters, then 5.
                    rest = itens[loop].Descricao.Trim() + " " + itens[loop].Compl.Trim() + (new string(' ', 50));
                    final = rest.Substring(25, 25);
                    rest = rest.Substring(0, 25);
                    pg1.Canvas.DrawText(rest.Trim(), inix + 46, iniy + 7, tintatp);
                    pg1.Canvas.DrawText(final.Trim(), inix + 46, iniy + 16, tintatp);
                    // Quantity and price are right-aligned in their 43-point cells using the
                    // "0.000" and "0.00" patterns, in the current culture's number format.
                    rest = itens[loop].Qtde.ToString("0.000");
                    pg1.Canvas.DrawText(rest, inix + 221 + publico.Direita(rest, tintatp, 43), iniy + 7, tintatp);
                    rest = itens[loop].Unitario.ToString("0.00");
                    pg1.Canvas.DrawText(rest, inix + 266 + publico.Direita(rest, tintatp, 43), iniy + 7, tintatp);
                    // Pump and single fees come from the contract record. Without one, the literal
                    // "0,00" is printed.
                    rest = "0,00";
                    if (dCnt != null)
                    {
                        rest = dCnt.taxabomb.ToString("0.00");
                    }
                    pg1.Canvas.DrawText(rest, inix + 311 + publico.Direita(rest, tintatp, 43), iniy + 7, tintatp);
                    rest = "0,00";
                    if (dCnt != null)
                    {
                        rest = dCnt.taxaunic.ToString("0.00");
                    }
                    pg1.Canvas.DrawText(rest, inix + 356 + publico.Direita(rest, tintatp, 43), iniy + 7, tintatp);
                    // The notes cell is drawn with empty text, so it stays blank on every row.
                    rest = "";
                    pg1.Canvas.DrawText(rest, inix + 401 + publico.Centralizar(rest, tintatp, 143), iniy + 7, tintatp);
                    pg1.Canvas.DrawText(rest, inix + 401 + publico.Centralizar(rest, tintatp, 143), iniy + 16, tintatp);
                    iniy = iniy + 20;
                }
                // Twelve points of spacing after the last item row before section 5.
                iniy = iniy + 12;

                pg1.Canvas.DrawText("5.CONDIÇÕES COMERCIAIS COMPLEMENTARES", inix, iniy, tintapt);

                iniy = iniy + 2;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 10, bordas);
                // The placeholders are replaced only when a contract record exists. Otherwise the
                // sentence prints with "#volmin#" and "#taxamin#" as is.
                rest = "Volume Mínimo de Bombeamente #volmin# M3.     Taxa Mínima R$ #taxamin#.";
                if (dCnt != null)
                {
                    rest = rest.Replace("#volmin#", dCnt.volumemin.ToString("0.00"));
                    rest = rest.Replace("#taxamin#", dCnt.taxamin.ToString("0.00"));
                }
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 8, tintatp);
                iniy = iniy + 10;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 10, bordas);
                rest = "Para serviços realizados de Segunda a Sexta Feira, após as 18:00 Hs, será acrescido sobre os itens do item 4, o percentual de 35%.";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 8, tintatp);
                iniy = iniy + 10;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 10, bordas);
                rest = "Para serviços realizados aos Sábados após as 12:00 Hs, será acrescido sobre os itens do item 4, o percentual de 35%.";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 8, tintatp);
                iniy = iniy + 10;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 10, bordas);
                // Same rule: without a contract record, the "#percdom#" token stays in the printed
                // sentence.
                rest = "Para serviços realizados Domingos ou Feriados, será acrescido o percentual de #percdom#%, ou a combinar.";
                if (dCnt != null)
                {
                    rest = rest.Replace("#percdom#", dCnt.percfer.ToString("0.00"));
                }
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 8, tintatp);
                iniy = iniy + 10;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 10, bordas);
                rest = "REAJUSTE: Os preços do item 4 serão reajustados conforme aumento dos materiais constituintes do concreto.";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 8, tintatp);
                iniy = iniy + 10;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 10, bordas);
                rest = "Outra Forma de Reajuste (Especificar): ";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 8, tintatp);
                iniy = iniy + 22;

                pg1.Canvas.DrawText("6.ENDEREÇO DA OBRA", inix, iniy, tintapt);

                iniy = iniy + 2;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Endereço", inix + 1, iniy + 7, tintatt);
                // Each site field comes from the obra record when the order has one, and otherwise
                // from the customer's own address.
                if (obra != null)
                {
                    rest = obra.endereco.Trim() + ", " + obra.numero.Trim() + " " + obra.complemento.Trim();
                    rest = rest.Trim();
                }
                else
                {
                    rest = cli.Logradouro.Trim() + ", " + cli.Numero.Trim() + " " + cli.Complemento.Trim();
                    rest = rest.Trim();
                }
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 16, tintatp);
                pg1.Canvas.DrawText("Bairro", inix + 355, iniy + 7, tintatt);
                if (obra != null)
                {
                    rest = obra.bairro.Trim();
                }
                else
                {
                    rest = cli.Bairro.Trim();
                }
                pg1.Canvas.DrawText(rest, inix + 355, iniy + 16, tintatp);
                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Município", inix + 1, iniy + 7, tintatt);
                if (obra != null)
                {
                    rest = obra.cidade.Trim();
                }
                else
                {
                    rest = cli.Cidade.Trim();
                }
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 16, tintatp);
                pg1.Canvas.DrawText("UF", inix + 325, iniy + 7, tintatt);
                if (obra != null)
                {
                    rest = obra.uf.Trim();
                }
                else
                {
                    rest = cli.UF.Trim();
                }
                pg1.Canvas.DrawText(rest, inix + 325, iniy + 16, tintatp);
                pg1.Canvas.DrawText("CEP", inix + 405, iniy + 7, tintatt);
                iniy = iniy + 20;
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 20, bordas);
                pg1.Canvas.DrawText("Contato", inix + 1, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Telefone", inix + 345, iniy + 7, tintatt);
                pg1.Canvas.DrawText("Telefone", inix + 445, iniy + 7, tintatt);
                iniy = iniy + 32;

                pg1.Canvas.DrawText("7.OBSERVAÇÕES IMPORTANTES", inix, iniy, tintapt);
                iniy = iniy + 2;
                // The fixed notes are drawn inside one 75-point box at 8-point line steps from its
                // top. Adding a line means enlarging the box and the 90-point step that follows
                // it.
                pg1.Canvas.DrawRect(inix, iniy, inix + 545, iniy + 75, bordas);
                rest = "a)O CONTRATANTE deverá disponibilizar local ambientalmente correto para limpeza dos equipamentos da CONTRATADA.";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 7, tintatp);
                rest = "b)O CONTRATANTE no dia da concretagem deverá disponibilizar um número adequado de profissionais ao perfeito";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 15, tintatp);
                rest = "   lançamento e adensamento do concreto.";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 23, tintatp);
                rest = "c)O levantamento do volume as ser programado/entregue é de responsabilidade do CONTRATANTE.";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 31, tintatp);
                rest = "d)O CONTRATANTE é responsável por fornecer sacos de cimento para elaboração da argamassa de lubrificação.";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 39, tintatp);
                rest = "e)O CONTRATANTE autoriza a entrega do concreto no local especificado, independente de sua presença.";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 47, tintatp);
                rest = "f)Fornecimentos de concreto além do efetivamente programado para entrega (cortes) poderão ou não";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 55, tintatp);
                rest = "   ser fornecidos pela CONTRATADA.";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 63, tintatp);
                rest = "g)Para programação de concreto contatar: 45 99999-0000 - Fulano - 45 3000-0000.";
                pg1.Canvas.DrawText(rest, inix + 1, iniy + 71, tintatp);

                iniy = iniy + 90;
                // Place and date line, right-aligned in 543 points, using the order date rather
                // than today's date.
                rest = empresa.Cidade.Trim() + "/" + empresa.UF.Trim() + ", " + ven.Data.ToString("dd/MM/yyyy") + ".";
                pg1.Canvas.DrawText(rest, inix + 1 + Direita(rest, tintatt, 543), iniy, tintatt);

                iniy = iniy + 30;
                // Two signature lines side by side: the first party on the left half, the branch
                // with its name and phone on the right half.
                pg1.Canvas.DrawLine(inix, iniy, inix + 265, iniy, bordas);
                pg1.Canvas.DrawLine(inix + 280, iniy, inix + 545, iniy, bordas);
                rest = "CONTRATANTE 1";
                pg1.Canvas.DrawText(rest, inix + Centralizar(rest, tintadt, 265), iniy + 8, tintadt);
                rest = empresa.Nome.Trim();
                pg1.Canvas.DrawText(rest, inix + 280 + Centralizar(rest, tintadt, 265), iniy + 8, tintadt);
                rest = publico.FormataFone(empresa.Fones.Trim());
                pg1.Canvas.DrawText(rest, inix + 280 + Centralizar(rest, tintadt, 265), iniy + 17, tintadt);

                iniy = iniy + 38;
                pg1.Canvas.DrawLine(inix, iniy, inix + 265, iniy, bordas);
                rest = "CONTRATANTE 2";
                pg1.Canvas.DrawText(rest, inix + Centralizar(rest, tintadt, 265), iniy + 8, tintadt);

                iniy = iniy + 38;
                // Witness signature lines appear only for witnesses named in the contract record,
                // each with a CPF line when one is given.
                if (dCnt != null)
                {
                    if (dCnt.test1nome.Trim() != "")
                    {
                        pg1.Canvas.DrawLine(inix, iniy, inix + 265, iniy, bordas);
                        rest = dCnt.test1nome;
                        pg1.Canvas.DrawText(rest, inix + Centralizar(rest, tintadt, 265), iniy + 8, tintadt);
                        if (dCnt.test1cpf.Trim() != "")
                        {
                            rest = "CPF No. " + dCnt.test1cpf;
                            pg1.Canvas.DrawText(rest, inix + Centralizar(rest, tintadt, 265), iniy + 17, tintadt);
                        }
                    }
                    if (dCnt.test2nome.Trim() != "")
                    {
                        pg1.Canvas.DrawLine(inix + 280, iniy, inix + 545, iniy, bordas);
                        rest = dCnt.test2nome;
                        pg1.Canvas.DrawText(rest, inix + 280 + Centralizar(rest, tintadt, 265), iniy + 8, tintadt);
                        if (dCnt.test2cpf.Trim() != "")
                        {
                            rest = "CPF No. " + dCnt.test2cpf;
                            pg1.Canvas.DrawText(rest, inix + 280 + Centralizar(rest, tintadt, 265), iniy + 17, tintadt);
                        }
                    }
                }

                // FinishPage must come before the next StartPage, because PdfDocument allows only
                // one open page at a time.
                document.FinishPage(pg1);



                cpag = 1;
                pi = new PdfDocument.PageInfo.Builder(595, 842, cpag + 1).Create();
                pg1 = document.StartPage(pi);
                pg1.Canvas.Density = 72;
                // Clause pages are scaled to 90% of their width, which is why text is wrapped at
                // 605 points: 605 × 0.9 ≈ 545, the same printed width as page 1.
                pg1.Canvas.Scale(0.9f, 1);
                iniy = 20;


                rest = "8.OBJETO DO CONTRATO.";
                pg1.Canvas.DrawText(rest, inix, iniy, tintatt);
                iniy = iniy + 9;
                rest = "8.1) O objeto do contrato é a execução de (sub)empreitada de construção civil, com utilização de materiais adquiridos de ";
                rest = rest + "terceiros, consistentes nos serviços técnicos de concretagem e bombeamento a serem prestados nas condições fixadas neste ";
                rest = rest + "contrato.";
                // Each clause adds its wrapped height. Headings add 9 points below them, clauses 2
                // between them and sections 12. There is no automatic page break, so the clause
                // text on each page must fit within its height.
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "8.2) O presente contrato somente terá início após a análise e aprovação de crédito e das condições econômico-financeiras ";
                rest = rest + "da CONTRATANTE pelo comitê de Crédito da CONTRATADA. Para tanto, como condição deste contrato, a CONTRATANTE se obriga a ";
                rest = rest + "fornecer todos os documentos e informaçoes que se fizerem necessárias para esses fins.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 12;
                rest = "9.DO PRAZO DA EXECUÇÃO.";
                pg1.Canvas.DrawText(rest, inix, iniy, tintapt);
                iniy = iniy + 9;
                rest = "9.1) O presente contrato entrará em vigor na data de sua assinatura e se desenvolverá pelo período necessário à execução";
                rest = rest + "dos serviços programados, não podendo ultrapassar 180 (cento e oitenta) dias; nesse caso o contrato se extinguirá ";
                rest = rest + "automaticamente, e se ainda houver serviços de concretagem a serem realizados, um novo contrato deverá ser ajustado,";
                rest = rest + "inclusive podendo este ter novas cláusulas e condições.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "9.2) Havendo consenso entre as partes o presente contrato poderá ser prorrogado, sendo esta prorrogação formalizada entre ";
                rest = rest + "as partes através de Termo Aditivo à este contrato.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);

                iniy = iniy + 12;
                rest = "10.DO VOLUME E DA RESISTÊNCIA DO CONCRETO.";
                pg1.Canvas.DrawText(rest, inix, iniy, tintapt);
                iniy = iniy + 9;
                rest = "10.1) O volume do concreto solicitado pelo CONTRATANTE é estimado, podendo ser reduzido ou estendido para cobrir as ";
                rest = rest + "necessidades da obra.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "10.2) A aferição deste volume é de responsabilidade da CONTRATANTE, que atenderá as orientações do responsável técnico";
                rest = rest + "de sua confiança e contratado às suas expensas.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "10.3) A definição da qtde de concreto a ser fornecido em cada etapa de concretagem é de responsabilidade do CONTRATANTE.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "10.4) É assegurado que o concreto fornecido terá resistência característica a compressão axial (Fck) maior ou igual ao ";
                rest = rest + "Fck especificado neste documento, quando avaliado conforme critérios definidos pela ABNT através dos procedimentos ";
                rest = rest + "descritos nas Normas Brasileiras Regulamentadoras.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "10.5) A adição de água no concreto em obra, por solicitação única e exclusiva da CONTRATANTE ou de profissional designado";
                rest = rest + "pela mesma, indiferente dos motivos alegados pela CONTRATANTE, configura adulteração do produto entregue, ficando a ";
                rest = rest + "CONTRATANTE como única responsável por eventuais danos ou prejuízos que venham a ser observados em decorrência desta ";
                rest = rest + "alteração, conforme termo constante no verso da nota fiscal de remessa, o qual deverá ser assinado pela CONTRATANTE para";
                rest = rest + "adição suplementar de água ao concreto.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "10.6) A CONTRATADA informa que o concreto não é impermeável, não podendo ser exposto ao tempo, sob pena de infiltrações e";
                rest = rest + "comprometimento de sua qualidade.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 12;

                rest = "11.DO PREÇO E DAS CONDIÇÔES.";
                pg1.Canvas.DrawText(rest, inix, iniy, tintapt);
                iniy = iniy + 9;
                rest = "11.1) Os serviços serão cobrados conforme quadro demonstrativo das especificações e valores unitários dos serviços ";
                rest = rest + "especificados no item 4.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.2) Nos valores indicados estão inclusos o valor dos materiais utilizados pela CONTRATADA na prestação de seus";
                rest = rest + "serviços.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.3) Os valores constantes das notas fiscais de remessa se referem a materiais. Os valores contratualmente devidos serão ";
                rest = rest + "aqueles constantes da(s) nota(s) fiscal fatura(s) (materiais e serviços).";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.4) Verificando-se modificações no custo dos materiais e outros insumos e/ou tributos dos serviços de concretagem, os";
                rest = rest + "valores contratados serão reajustados. Para tal será efetivado aditivo ao presente contrato, e enviado peta CONTRATADA à";
                rest = rest + "CONTRATANTE. No caso de recusa do CONTRATANTE em cumprir o reajuste contratual devidamente justificado pela CONTRATADA,";
                rest = rest + "ocasionando eventual desequilibrio econômico e financeiro do contrato, quaisquer partes poderão rescindir o presente";
                rest = rest + "contrato.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.5) Caso a CONTRATANTE solicite a adição de novos produtos aos traços  ou incorpore novas propriedades, estabelece-se";
                rest = rest + "que a CONTRATADA fica autorizada a rever os preços ora estabelecidos neste contrato. Devendo toda e qualquer adição ou";
                rest = rest + "modificação ser informada à CONTRATADA, com temppo hábil para validação dos novos traços.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.6) Nos valores constantes na Nota Fiscal de Simples remessa não está incluída a parcela dos serviços. O débito";
                rest = rest + "respectivo será oportunamento apresentado pela Nota Fiscal Fatura de Serviços que será enviada ao endereço fornecido";
                rest = rest + "neste contrato pelo CONTRATANTE.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.7) Deixando a CONTRATANTE de pagar em seus respectivos vencimentos, os títulos emitidos em decorrência do acordado";
                rest = rest + "neste contrato será o valor devido atualizado monetariamente, acrescido de juros moratórios e multa, tudo calculado";
                rest = rest + "pro rata temporis de acordo com a política de crédido da CONTRATADA. Serão ainda de responsabilidade da CONTRATANTE as";
                rest = rest + "despesas de protesto de títulos extrajudiciais e as custas judiciais, bem como honorários de advogados.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.8) No caso do cliente não vir a receber o boleto bancário, deverá este comunicar imediatamente a CONTRATADA, por";
                rest = rest + "escrito, ou outro meio, com antecedência mínima de 05 (cinco) dias antes do vencimento da obrigação para que a CONTRATADA";
                rest = rest + "providencie o envio do boleto bancário no endereço fornecido pela CONTRATANTE.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.9) No caso de ausência de comunicação, poderá a CONTRATADA enviar o título ao Tabelionato de Protestos, exercendo seu";
                rest = rest + "direito de credora, nada tendo o CONTRATANTE a reclamar sobre eventuais danos extrapatrimoniais ou patrimoniais advindos";
                rest = rest + "desse fato, tendo em vista o exercício regular de direito da CONTRATANTE.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.10) Os serviços prestados pela CONTRATADA serão representados por notas fiscais fatura de serviços, que serão pagas";
                rest = rest + "mediante boleto bancário, emitido para pagamento na respectiva rede bancária nos prazos previstos e contratados.";
                rest = rest + "Somente serão admitidos depósitos bancários mediante autorização e fornecimento de número de identificação pela";
                rest = rest + "CONTRATANTE.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.11) O pagamento realizado mediante depósito bancário não autorizado pela CONTRATADA não desobrigará o cliente da";
                rest = rest + "obrigação assumida e não obstará o envio do título ao Cartório de Protestos local, tendo em vista o pagamento";
                rest = rest + "realizado de forma diversa da contratada.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.12) Para preços na confição A VISTA/ANTECIPADO, o concreto só será fornecido após a compensação e depósito dos valores";
                rest = rest + "negociados.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "11.13) É facultado à CONTRATADA, após avaliação do cadastro, através de seu Comitê de Crédito, estipular limite de";
                rest = rest + "crédito;  e caso for, negar o fornecimento do concreto ou ainda autorizar a entrega somente até onde o";
                rest = rest + "referido limite de crédito permitir, não tendo portanto o CONTRATANTE nenhum direito a indenização, seja a";
                rest = rest + "qual título for.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);

                iniy = iniy + 12;
                rest = "12.DA RESPONSABILIDADE DA CONTRATADA.";
                pg1.Canvas.DrawText(rest, inix, iniy, tintapt);
                iniy = iniy + 9;
                rest = "12.1) Cumprir as obrigacoes e deveres assumidos no presente contrato.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "12.2) Responsabilizar-se pelo controle e a qualidade dos materiais empregados na prestação de serviços, bem como obedecer o preparo, transporte e entrega do concreto na obra referida neste contratom de acordo com as normas técnicas brasileiras vigentes.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "12.3) Responder pelos serviços prestados e materiais fornecidos, obedecendo as normas vigentes NBR`s, aplicado a concreto dosado em central e serviços de concretagem.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);

                iniy = iniy + 12;
                rest = "13.DA RESPONSABILIDADE DO CONTRATANTE.";
                pg1.Canvas.DrawText(rest, inix, iniy, tintapt);
                iniy = iniy + 9;
                rest = "13.1) Cumprir por si ou por seus prepostos as obrigações e deveres assumidos no presente contrato.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "13.2) Ter profissional técnico habilitado para execução da obra. Devendo este, de comum acordo com a CONTRATADA, observar sugestões de ordem técnica, visando a perfeita e racional execução dos serviços.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "13.3) Responsabilizar-se pela perda de resistência do concreto quando, por sua culpa, o concreto não puder ser descarregado no período de tempo adquado. Principalmente pela falta de profissional habilitado para orientar a pergeira utilização do concreto usinado e /ou execução da obra.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "13.4) Responder pelas consequências devido a vícios de obra, tais como mau escoramento, formas mal travadas, deformas mal travadas, deformas antecipadas, adição de água, concreto mal lançado e falhas semelhantes. Inclusive por acidentes que podem advir desses vícios.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "13.5) Assegyrar ai veículos e equipamentos da CONTRATADA, acesso seguro e estável no canteiro de obras e nas respectivas vias de acesso até o ponto de descarga do concreto. Respondendo pela liberação das áreas de estacionamento dos equipamentos da CONTRATADA, em locais onde houverem restrições, por ordem dos orgãos reguladores de trânsito, inclusive pelas multas decorrentes deta não liberação.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "13.6) Verificar antes da descarga do concreto o lacre e o tipo de concreto constante na nota de remessa. Reclamações posteriores não serão aceitas. Na dúvida o CONTRATANTE não deverá autorizar a aplicação do concreto.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "13.7) O CONTRATANTE deve atender todas as normas técnicas (NBR´s) e orientações do técnico responsável contratado por esta, referente ao lançamento, adensamento e cura do concreto.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "13.8) A cada início de operação do serviço de bombeamento e havendo necessidade, a CONTRATANTE deverá disponibilizar as suas expensas, cimento em quantidade necessária à boa formação de argamassa de lubrificação.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "13.9) Com a assinatura da nota fiscal de simples remessa pelo CONTRATANTE ou seu preposto, reconhece aquele expressamente o volume, bem como características constantes no corpo desta.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "13.10) Pelo controle tecnológico do concreto de toda a obra. Devendo para isto contratar, as suas expensas, laboratório terceirizado.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);

                iniy = iniy + 12;
                rest = "14.DOS TRIBUTOS.";
                pg1.Canvas.DrawText(rest, inix, iniy, tintapt);
                iniy = iniy + 9;
                rest = "14.1) Para efeitos de recolhimento do Imposto Municipal, mais precisamento o Imposto Sobre Serviços de Qualquer Natureza, observará a CONTRATADA a legislação municipal da localidade da obra.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "14.2) Na hipótese de Municipalidade atribuir responsabilidade tributária ao tomador do serviço, lhe impingindo a obrigação de reter o valor da fatura ou nota fiscal emitida pelo prestador de serviço, a CONTRATADA se compromete a informar a CONTRATANTE, para todos os efeitos legais, a base de cálculo que deverá ser utilizada para efeitos de recolhimento tributário, em consonância com a Lei Complementar Federal no. 116/2003.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 12;
                document.FinishPage(pg1);



                // Page 3 repeats page 2's setup: y restarts at 20 with the same 90% horizontal
                // scale.
                cpag = 2;
                pi = new PdfDocument.PageInfo.Builder(595, 842, cpag + 1).Create();
                pg1 = document.StartPage(pi);
                pg1.Canvas.Density = 72;
                pg1.Canvas.Scale(0.9f, 1);
                iniy = 20;
                rest = "15.CONDIÇÕES GERAIS PARA OS SERVIÇOS DE CONCRETAGEM.";
                pg1.Canvas.DrawText(rest, inix, iniy, tintapt);
                iniy = iniy + 9;
                rest = "15.1) As concretagens serão acordadas mediante programações pré-estabelecidas en as partes, dentro da disponibilidade da CONTRATADA.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.2) O volume mínimo de transporte e entrega pela CONTRATADA é de 2 m3 (dois metros cúbicos).";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.3) Caso no dia da execução dos serviços de concretagem programados anteriormente entre as partes, e não havendo a execução dos serviços de bombeamente por culpa do CONTRATANTE, fica o mesmo desde já obrigado a pagar a taxa mínima de bombeamento, estabelecida anteriormente no item 5.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.4) A taxa mínima deverá ser cobrada quantas vezes forem executados os serviços de bombeamento que exijam a mudança de equipamento par lançamentos ou a concretagem não atinja o mínimo estabelecido, conforme item 5.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.5) Todo esfoços será desenvolvido pelas partes para que a aplicação do concreto seja imediata. Não sendo isso possível, o tempo de descarga será limitado, de forma a preservar a validade do concreto.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.6) Para efeito de medições, serão considerados os volumes constantes das betoneiras mencionados nas notas fiscais de remessa.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.7) A CONTRATADA montará o equipamento no dia e horário estabelecidos, devendo, entretando, o programa de bombeamento ser fornecido pelo CONTRATANTE com antecedência de 05 (cinco) dias úteis. A CONTRATADA fornecerá e montará a tubulação para o bombeamento de concreto, sendo que o CONTRATANTE fornecerá o apoio necessário e o escoramento da tubulação.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.8) O cancelamento da programação pela CONTRATANTE somente será aceito se comunicado com 24H (concretagem convencional) ou 48H (concretagem com bombeamento) de antecedência, devendo ser efetuado mediante comunicação por escrito ou qualquer outro meio idôneo de comunicação de forma a possibilitar seu registro e comprovação.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.9) Durante o bombeamento, a CONTRATADA disponibilizará pessoal adequado ao serviço. A mão de obra de lançamento e adensamento é de responsabilidade da CONTRATANTE, devendo ser eum um número mínimo de 4 (quatro) pessoas. A CONTRATADA poderá solicitar ao CONTRATANTE a colocação de mão de obra suplementar para que os serviços não sofram interrupção ou cabem demorando mais que o estipulado em norma.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.10) A contratante não poderá ceder ou transferir direitos e obrigações oriundas deste contrato.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.11) Declaram as partes que tomaram conhecimento prévio do conteúdo deste instrumento e o revisaram antes de assiná-lo, tendo havido tempo suficiente para avaliação e assimilação de todas as condições, requisitos, direitos e obrigações nele inseridos, pois o texto é claro e de fácil compreensão.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.12) A declaração de invalidade, ilegalidade ou inexequibilidade de qualquer das cláusulas ou disposições contidas no contrato por qualquer tribunal ou outro órgão competente não invalidarão as denaus cláusulas, permanecendo o contrato em pleno vigor em relação às cláusulas remanescentes.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.13) Qualquer tolerância entre as partes com relação ao inadimplemento, não cumprimento de qualquer obrigação ou cláusula, não deve constituir um precedente, renúncia a obrigações, emenda ou renovação deste contrato.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.14) Este instrumento vincula as partes, seus herdeiros e sucessores a qualquer título, portanto, é vedado às partes realizar cessão ou quaisquer tipos de transferência de seus direitos e obrigações, a qualquer título e sob qualquer forma, seja total ou parcial.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.15) Ocorrendo negativação no cadastro da CONTRATANTE, especialmente nos cadastros de inadimplentes, como por exemplo SERASA, SPC entre outros, a CONTRATADA a seu exclusivo critério poderá deixar de fornecer os serviçõs previstos neste contrato, inclusive poderá rescindir de imediato o contrato, não implicando esta decisão em inadimplemento contratual.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "15.16) O contrato é reconhecido pelas partes como título executivo extrajudicial, na forma do Artigo 585, inciso II, do Código de Processo Civil Brasileiro, para efeito da exigência da execução de suas obrigações e da cobrança de todos os valores apurados e considerados devidos.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);

                iniy = iniy + 12;
                rest = "16.RESCISÃO CONTRATUAL.";
                pg1.Canvas.DrawText(rest, inix, iniy, tintapt);
                iniy = iniy + 9;
                rest = "16.1) O presente contrato não obriga nenhuma das partes a utilizar ou fornecer a totalidade do serviços, podendo a qualquer tempo, um dos CONTRATANTES notificar o OUTRO do seu interesse em continuar na execução do presente, não cabendo, pela desistência, nenhuma indenização de parte à parte, mas ficando obrigado ao cumprimento das obrigações decorrentes da parte efetivamente executada.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "16.2) A notificação referida nesta cláusula deverá ser por escrito, mediante carta protocolada, considerando-se rescindido o contrato a partir da data de protocolização.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "16.3) A inadimplência da CONTRATANTE implicará na rescisão automatica de preno direito do presente contrato, indepedente da interpelação ou notificação judicial ou extrajudicial nos casos previstos na lei, em especial nas seguintes hipóteses:";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "      a) Descumprir qualquer obrigação prevista neste contrato ou lei, especialmente a de pagar os preços dos serviços no vencimento;";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "      b) Descumprir obrigações previstas em contrato celebrado com terceiros e que por este fato seja afetada a sua solvência.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;

                rest = "16.4) O cumprimento do presente contrato pela CONTRATADA fica condicionado à inexistência de qualquer inscrição em nome do CONTRATANTE junto aos órgão de proteção ao crédito.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);

                iniy = iniy + 12;
                rest = "17.FORO.";
                pg1.Canvas.DrawText(rest, inix, iniy, tintapt);
                iniy = iniy + 9;
                rest = "17.1) Fica eleito o foro da cidade onde se encontra instalada a filial da CONTRATADA, indicada na primeira página deste contrato, para dirimir todas as dúvidas porventura oriundas do presente contrato, com renúncia expressa de qualquer outro, por mais privilegiado que seja.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 20;

                rest = "Por estarem de pleno acordo com os termos e cláusulas constantes deste contrato, as partes o assinam, conjuntamente com as testemunhas.";
                iniy = iniy + publico.Justificar(rest, pg1.Canvas, 605, (int)inix, (int)iniy, tintatp);
                iniy = iniy + 2;


                document.FinishPage(pg1);


                // The PDF goes into a "PDF" folder under the app's personal directory.
                // CreateDirectory does nothing when the folder exists, and its failure is ignored
                // here; the write below fails and reports through erro instead.
                string dirdown = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "PDF");
                try
                {
                    Directory.CreateDirectory(dirdown);
                }
                catch (Exception ex)
                {

                }





                try
                {
                    Java.IO.File file = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments + Java.IO.File.Separator + "contrato_" + pedido.ToString() + ".pdf");
                    // The file is named contrato_<order>.pdf, so FileMode.Create makes a new
                    // contract for the same order overwrite the previous file.
                    String toFile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "PDF/contrato_" + pedido.ToString() + ".pdf");
                    using FileStream fsr = new FileStream(toFile, FileMode.Create);
                    // The whole document is serialized into the stream in one call, then flushed
                    // and closed before sharing, so the shared file is complete.
                    document.WriteTo(fsr);
                    fsr.Flush();
                    fsr.Close();

                    // Closing the document after writing releases its pages. nomeanexo is set only
                    // when the write succeeded.
                    document.Close();
                    nomeanexo = toFile;
                    publico.Compartilhar(toFile);

                }
                catch (Exception ex)
                {
                    erro = "CWA(1): " + ex.ToString();
                }

            }
            catch (Exception ex)
            {
                erro = "CWA: " + ex.ToString();
            }
        }

        /// <summary>
        /// Encodes text as base64 of its UTF-8 bytes, without a byte-order mark since that is the
        /// StreamWriter default; "abc" becomes "YWJj". Flush is required before ToArray, or the
        /// bytes would still be in the writer's buffer. This is how SQL is packed into the API
        /// envelope.
        /// </summary>
        public static string TextoTo64(string texto)
        {
            MemoryStream ms = new MemoryStream();
            StreamWriter sw = new StreamWriter(ms);
            try
            {
                sw.Write(texto);
                sw.Flush();
                byte[] textodata = ms.ToArray();
                string texto64 = Convert.ToBase64String(textodata);
                return texto64;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return "";
            }
        }

        /// <summary>
        /// Encodes a bitmap as base64 PNG. The quality argument 0 does not lower PNG quality,
        /// because Android ignores it for lossless formats. A null bitmap or a compression error
        /// returns "".
        /// </summary>
        public static string BitmapTo64(Bitmap imagem)
        {
            MemoryStream ms = new MemoryStream();
            try
            {
                imagem.Compress(Bitmap.CompressFormat.Png, 0, ms);
                byte[] bitmapdata = ms.ToArray();
                ms.Dispose();
                string bitb64 = Convert.ToBase64String(bitmapdata);
                return bitb64;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return "";
            }
        }

        /// <summary>
        /// Decodes base64 into text, reading the bytes as UTF-8 unless a byte-order mark says
        /// otherwise. Invalid base64 throws FormatException, which is caught and returns "".
        /// </summary>
        public static string TextoFrom64(string texto)
        {
            MemoryStream ms = new MemoryStream();
            StreamReader sr = new StreamReader(ms);
            try
            {
                byte[] base64EncodedBytes = System.Convert.FromBase64String(texto);
                // The reader built before the try is replaced here by one over the decoded bytes;
                // only this one is read.
                ms = new MemoryStream(base64EncodedBytes);
                sr = new StreamReader(ms);
                string decodificado = sr.ReadToEnd();
                return decodificado;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return "";
            }
        }

        /// <summary>
        /// Appends the two CNPJ check digits to the first 12 digits of numero and returns the
        /// 14-digit string. Each digit is multiplied by the weight at the same position in fm (then
        /// fm2 for the second digit, which also covers the first check digit). The sum is taken mod
        /// 11: a remainder below 2 gives digit 0, otherwise 11 minus the remainder. Example:
        /// "112223330001" sums to 102, remainder 3, digit 8; then 120, remainder 10, digit 1,
        /// giving "11222333000181".
        /// </summary>
        public static string CalcularDigCNPJ(string numero)
        {
            int i = 0;
            int s1 = 0;
            int s2 = 0;
            int dg1 = 0;
            int dg2 = 0;
            string doc = "";
            string dn = "";
            string fm = "543298765432";
            string fm2 = "6543298765432";
            string af = "";
            try
            {
                // The input must be at least 12 characters long and pass IsNumeric. Punctuation
                // within the first 12 characters makes Int32.Parse throw, and the method returns
                // "".
                if (numero.Trim() == "" || numero.Trim().Length < 12)
                    return "";
                if (!publico.IsNumeric(numero))
                    return "";
                doc = numero.Trim();
                doc = doc.Substring(0, 12);
                for (i = 0; i <= 11; ++i)
                {
                    dn = doc.Substring(i, 1);
                    af = fm.Substring(i, 1);
                    s1 = s1 + Int32.Parse(dn) * Int32.Parse(af);
                }
                i = s1 % 11;
                if (i < 2)
                    dg1 = 0;
                else
                    dg1 = 11 - i;
                // The first check digit joins the number before the second pass, so the second sum
                // covers 13 digits.
                doc = doc + dg1.ToString("0");
                for (i = 0; i <= 12; ++i)
                {
                    dn = doc.Substring(i, 1);
                    af = fm2.Substring(i, 1);
                    s2 = s2 + Int32.Parse(dn) * Int32.Parse(af);
                }
                i = s2 % 11;
                if (i < 2)
                    dg2 = 0;
                else
                    dg2 = 11 - i;
                doc = doc + dg2.ToString("0");
                return doc;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Same mod-11 scheme for CPF: weights 10 down to 2 over the first 9 digits, then 11 down
        /// to 2 over those 9 plus the first check digit. Example: "111444777" sums to 162,
        /// remainder 8, digit 3; then 204, remainder 6, digit 5, giving "11144477735". Inputs
        /// shorter than 9 characters or with letters return "".
        /// </summary>
        public static string CalcularDigCPF(string numero)
        {
            int i = 0;
            int s1 = 0;
            int s2 = 0;
            int dg1 = 0;
            int dg2 = 0;
            string doc = "";
            string dn = "";
            int[] fm = new int[9] { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] fm2 = new int[10] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int af = 0;
            try
            {
                if (numero.Trim() == "" || numero.Trim().Length < 9)
                    return "";
                if (!publico.IsNumeric(numero))
                    return "";
                doc = numero.Trim();
                doc = doc.Substring(0, 9);
                for (i = 0; i <= 8; ++i)
                {
                    dn = doc.Substring(i, 1);
                    af = fm[i];
                    s1 = s1 + Int32.Parse(dn) * af;
                }
                i = s1 % 11;
                if (i < 2)
                    dg1 = 0;
                else
                    dg1 = 11 - i;
                doc = doc + dg1.ToString("0");
                for (i = 0; i <= 9; ++i)
                {
                    dn = doc.Substring(i, 1);
                    af = fm2[i];
                    s2 = s2 + Int32.Parse(dn) * af;
                }
                i = s2 % 11;
                if (i < 2)
                    dg2 = 0;
                else
                    dg2 = 11 - i;
                doc = doc + dg2.ToString("0");
                return doc;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Looks up a postal code on a remote web service and returns the raw XML reply. LoadXml is
        /// only a well-formedness check: a reply that is not XML, or any network error, returns "".
        /// The resolver is set to null so parsing fetches no external entities or DTDs.
        /// </summary>
        public static string PesquisarCEP(string cep)
        {
            string xml;
            System.Xml.XmlDocument xmldados = new System.Xml.XmlDocument();
            xmldados.XmlResolver = null;

            try
            {
                HttpClient c = new HttpClient();
                // No timeout is set, so the blocking .Result waits for HttpClient's default
                // timeout. The code is trimmed and appended to the query string as is.
                HttpResponseMessage resp = c.GetAsync("http://www.vendor.example/ws/consultacep.php?cep=" + cep.Trim()).Result;
                xml = resp.Content.ReadAsStringAsync().Result;
                resp.Dispose();
                c.Dispose();
                GC.Collect();
                xmldados.LoadXml(xml);
                return xml;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        public static string LerBarCode()
        {
            return "";
        }

        /// <summary>
        /// Removes the separators used in phone numbers, CPF/CNPJ and postal codes: space,
        /// underscore, hyphen, dot, slash, comma and parentheses. Letters stay. Example: "(12)
        /// 3456-7890" becomes "1234567890", ready for FormataFone. A null text throws, since there
        /// is no try block.
        /// </summary>
        public static string LimparNumeros(string texto)
        {
            string novo = "";
            novo = texto;
            novo = novo.Replace(" ", "");
            novo = novo.Replace("_", "");
            novo = novo.Replace("-", "");
            novo = novo.Replace(".", "");
            novo = novo.Replace("/", "");
            novo = novo.Replace(",", "");
            novo = novo.Replace("(", "");
            novo = novo.Replace(")", "");
            return novo;
        }

        /// <summary>
        /// Trims the text, then cuts it to tamanho characters. A negative tamanho makes Substring
        /// throw.
        /// </summary>
        public static string LimitaTamanho(string texto, int tamanho)
        {
            string r = texto.Trim();
            if (r.Length <= tamanho)
                return r;
            r = r.Substring(0, tamanho);
            return r;
        }

        /// <summary>
        /// Writes one log row to the local database through MeuDB.IncluirLog, with a dd/MM/yyyy
        /// HH:mm:ss timestamp, the module name, a short message and details. The API wrappers call
        /// it on every reply and failure, so it runs on whatever thread they run on.
        /// </summary>
        public static void gravarelog(string modulo, string merro, string derro)
        {
            var db = new MeuDB();
            elog reg = new elog();
            reg.hora = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            reg.modulo = modulo;
            reg.mensagem = merro;
            reg.detalhes = derro;
            db.IncluirLog(reg);
            reg = null;
            GC.Collect();

        }

        /// <summary>
        /// Sends one ICMP ping and reports whether it succeeded. The reply is awaited, then a fixed
        /// 5-second delay follows, so every call takes at least 5 s. Errors such as an unresolvable
        /// host set erro and return false.
        /// </summary>
        public static async Task<bool> PingIp(string endereco)
        {
            try
            {
                Ping ping = new Ping();
                PingReply ret = await ping.SendPingAsync(endereco);
                await Task.Delay(5000);
                if (ret.Status == IPStatus.Success)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                erro = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks whether a TCP connection to port 80 on endereco succeeds within 5000 ms, using
        /// the Connectivity plugin. An exception counts as unreachable, with its message in erro.
        /// </summary>
        public static async Task<bool> Acessivel(string endereco)
        {
            try
            {
                bool r = await CrossConnectivity.Current.IsRemoteReachable(endereco, 80, 5000);
                return r;
            }
            catch (Exception ex)
            {
                erro = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Runtime permissions needed for Bluetooth scanning and connecting on Android 12 and
        /// later, together with fine location.
        /// </summary>
        private static string[] ANDROID_12_BLE_PERMISSIONS = new[]
        {
        Manifest.Permission.BluetoothScan, Manifest.Permission.BluetoothConnect,Manifest.Permission.AccessFineLocation
};

        /// <summary>
        /// Requests those permissions only on Android 12 (API S) or newer; on older versions
        /// nothing is requested here. The user's answer arrives in the activity's permission
        /// callback with requestCode.
        /// </summary>
        public static void requestBlePermissions(Activity activity, int requestCode)
        {

            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                ActivityCompat.RequestPermissions(activity, ANDROID_12_BLE_PERMISSIONS, requestCode);

            }

        }

        /// <summary>
        /// Returns the device's Settings.Secure ANDROID_ID string, not a modem identifier. On
        /// failure it returns "" with erro set.
        /// </summary>
        public static string RetornaIMEI(Context contexto)
        {
            try
            {
                string deviceId = Android.Provider.Settings.Secure.GetString(contexto.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                return deviceId;
            }
            catch (Exception ex)
            {
                erro = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Returns the hardware address of the first active Wi-Fi or Ethernet interface as
        /// colon-separated hex pairs; bytes 0A 1B 2C become "0A:1B:2C". Interfaces are sorted by
        /// type before one is picked, so Ethernet, the lower enum value, wins over Wi-Fi when both
        /// are up. With no match, networkInterface is null, the next call throws, and "" is
        /// returned with erro set.
        /// </summary>
        public static string PegaIMEI(Context contexto)
        {
            try
            {
                var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                .OrderBy(intf => intf.NetworkInterfaceType)
                .FirstOrDefault(intf => intf.OperationalStatus == OperationalStatus.Up
                        && (intf.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                            || intf.NetworkInterfaceType == NetworkInterfaceType.Ethernet));
                var addressBytes = networkInterface.GetPhysicalAddress();
                var formattedString = string.Join(":", addressBytes.GetAddressBytes().Select(b => b.ToString("X2")));
                return formattedString;
            }
            catch (Exception ex)
            {
                erro = ex.Message;
                return "";
            }
        }
    }
}
