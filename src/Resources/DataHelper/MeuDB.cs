/*
 * Wraps the app's local SQLite file, kept in the Personal special folder, with sqlite-net. It
 * creates or deletes the schema and inserts and reads rows for clients, products, sales, accounts,
 * works, notes, barcodes, logs and tax rules. It also copies the file or uploads table contents as
 * a backup. Most data methods rebuild the file path, assign a new SQLiteConnection to con, run one
 * sqlite-net call and write "OK" or an error text to resultado. Callers therefore read resultado
 * after each call to tell a failure from an empty result. Except for Compartilhar, methods catch
 * their own exceptions and return null, false, -1, 0, an empty string or the message instead.
 */
using Android.Util;
using DaltaTro.Resources.DataHelper;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DaltaTro.Resources.DataHelper
{
    /// <summary>
    /// An instance holds one open connection at a time. Each data call replaces the connection left
    /// by the previous call, and resultado and qry describe only the latest call. Query results are
    /// already materialized lists, so they stay usable after the next call disposes the connection
    /// that produced them.
    /// </summary>
    public class MeuDB
    {
        /// <summary>
        /// Status of the last call: "OK" on success, or a label with the method name plus the
        /// exception message. LimparTributacoes, the three LocalizarTrib methods and LerAssinatura
        /// do not set it on success, so after them it keeps whatever an earlier call left.
        /// LocalizarCBarra writes its own not-found text.
        /// </summary>
        public string resultado;
        /// <summary>
        /// Scratch text for the statement being built, rewritten before each use. AtualizarCliente,
        /// AtualizarVendas and AtualizarObras declare a local with the same name, so they leave
        /// this field untouched.
        /// </summary>
        private string qry;
        /// <summary>
        /// Backing field for con; it stays null until the first method that opens a connection
        /// runs.
        /// </summary>
        private SQLiteConnection conexao;
        /// <summary>
        /// The connection of the most recent call. Setting a new one closes the one it replaces, so
        /// each MeuDB keeps one file handle open.
        /// </summary>
        public SQLiteConnection con { get { return conexao; } set { conexao?.Dispose(); conexao = value; } }
        /// <summary>
        /// Full path of the database file. Nearly every method reassigns it from folder before use,
        /// so its earlier value never matters.
        /// </summary>
        private string LocalDB;
        /// <summary>
        /// Resolved once per instance when it is constructed. LocalArquivo also returns this path
        /// as its success value.
        /// </summary>
        private string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// Used only for the IsNumeric checks in ListarClientes, ListarProdutos, PrxVenda and
        /// PrxItem.
        /// </summary>
        private funcoes f = new funcoes();

        /// <summary>
        /// Copies the database file byte for byte into the MyDocuments special folder. It returns
        /// folder on success or the exception message on failure, so callers tell the outcomes
        /// apart by comparing the result with that path. The copy's name carries only the two-digit
        /// month from DateTime.Now. In March the target ends in 03.db, and FileMode.Create
        /// overwrites any copy made earlier in the same month.
        /// </summary>
        public string LocalArquivo()
        {
            LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
            string destino = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "janusrsbck" + DateTime.Now.ToString("MM") + ".db");
            // The reader is opened before the writer. A missing source makes FileMode.Open throw
            // before any target file is created, and the message is returned.
            try
            {
                using System.IO.BinaryReader r = new System.IO.BinaryReader(new System.IO.FileStream(LocalDB, System.IO.FileMode.Open));
                using System.IO.BinaryWriter w = new System.IO.BinaryWriter(new System.IO.FileStream(destino, System.IO.FileMode.Create));

                int len = 0;
                byte[] buffer = new byte[2048];
                // Reads 2048-byte blocks until Read returns 0. Only len bytes are written each
                // pass, so a final partial block, say 500 bytes, adds exactly 500 bytes and the
                // copy is not padded.
                while ((len = r.Read(buffer, 0, buffer.Length)) > 0)
                {
                    w.Write(buffer, 0, len);
                }
                // Pushes buffered bytes to the file. The using declarations then dispose the
                // writer and the reader in reverse order when the try block ends.
                w.Flush();
            }
            catch (Exception error)
            {
                GC.Collect();
                return error.Message;
            }
            GC.Collect();
            return folder;
        }

        /// <summary>
        /// Uploads table contents rather than the file. Clients, accounts, today's logs, sales,
        /// sale items and payments are each read through the listing methods below and serialized
        /// to JSON with Newtonsoft. Each result is passed through publico.TextoTo64 and placed as a
        /// quoted literal in an INSERT ... SELECT that publico.APIExecutar runs with contexto. It
        /// returns "Backup realizado" if no exception reaches it, or the exception message
        /// otherwise.
        /// </summary>
        public async Task<string> BackupBB(Android.Content.Context contexto)
        {
            LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
            string destino = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "janusrsbck" + DateTime.Now.ToString("yyyMMdd") + ".db");
            try
            {
                // An empty filter makes ListarClientes return every client. The listing methods
                // catch their own errors and return null, which SerializeObject writes as the text
                // null. A failed read therefore does not stop the backup, and its resultado is
                // overwritten by the next listing.
                List<Clientes> li = ListarClientes("");
                String cli = JsonConvert.SerializeObject(li);

                // Passing 0 skips ListarContas' client and status filter, so accounts of every
                // client and status are included.
                List<Contas> tt = ListarContas(0);
                String cta = JsonConvert.SerializeObject(tt);

                // ListarLogs matches this text as a LIKE prefix of hora. Only log rows whose hora
                // starts with today's date in dd/MM/yyyy form are sent.
                List<elog> ll = ListarLogs(DateTime.Now.ToString("dd/MM/yyyy"));
                String log = JsonConvert.SerializeObject(ll);

                List<Vendas> vdd = ListarVendas();
                String ven = JsonConvert.SerializeObject(vdd);

                List<VendasItens> nt = ListarItensGeral();
                String itm = JsonConvert.SerializeObject(nt);

                List<Pagamentos> pg = ListarPagamentosGeral();
                String pgs = JsonConvert.SerializeObject(pg);

                // Each payload goes to its own aux table in a separate call, in this order. If one
                // call throws, the later payloads are not sent, while the earlier calls have
                // already run.
                String z = "INSERT INTO aux_xclie SELECT '" + publico.TextoTo64(cli) + "' AS base64;";
                publico.APIExecutar(z, contexto);
                z = "INSERT INTO aux_xctas SELECT '" + publico.TextoTo64(cta) + "' AS base64;";
                publico.APIExecutar(z, contexto);
                z = "INSERT INTO aux_xlogs SELECT '" + publico.TextoTo64(log) + "' AS base64;";
                publico.APIExecutar(z, contexto);
                z = "INSERT INTO aux_xvendas SELECT '" + publico.TextoTo64(ven) + "' AS base64;";
                publico.APIExecutar(z, contexto);
                z = "INSERT INTO aux_xitens SELECT '" + publico.TextoTo64(itm) + "' AS base64;";
                publico.APIExecutar(z, contexto);
                z = "INSERT INTO aux_xpagtos SELECT '" + publico.TextoTo64(pgs) + "' AS base64;";
                publico.APIExecutar(z, contexto);

            }
            catch (Exception error)
            {
                GC.Collect();
                return error.Message;
            }
            GC.Collect();
            return "Backup realizado";
        }

        /// <summary>
        /// Opens the platform share sheet for the file at arquivo through Xamarin.Essentials Share,
        /// with MeuDB as the title. Because it is async void, control returns to the caller at the
        /// await, and the caller cannot wait for sharing to finish. Unlike the other methods, it
        /// has no try block.
        /// </summary>
        public async void Compartilhar(string arquivo)
        {
            ShareFileRequest requisicao = new ShareFileRequest();
            requisicao.Title = "MeuDB";
            requisicao.File = new ShareFile(arquivo);

            await Share.RequestAsync(requisicao);
        }

        #region Local
        /// <summary>
        /// Only opens the connection without touching any table. With sqlite-net's default open
        /// flags, the file is created empty if it does not exist yet.
        /// </summary>
        public bool IniciarCON()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                // Writes the folder path to the Android log under the tag DB.
                Log.Info("DB", folder);
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (IniciarCON): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Opens or creates the file and runs CreateTable for twenty mapped types. sqlite-net's
        /// CreateTable creates a missing table and adds columns a class has gained to an existing
        /// one. Calling this on a populated file therefore keeps its rows. If one call throws, the
        /// tables created before it remain and false is returned.
        /// </summary>
        public bool CriarDB()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                Log.Info("DB", folder);

                con = new SQLiteConnection(LocalDB);

                // A type not listed here gets no table from this method. Types used only as query
                // results, such as retcsaldo, GruposRow, VerRecbtos and LinhaNota, are absent on
                // purpose of this list being for stored rows.
                con.CreateTable<Empresa>();
                con.CreateTable<Clientes>();
                con.CreateTable<Produtos>();
                con.CreateTable<Grade>();
                con.CreateTable<Vendas>();
                con.CreateTable<VendasItens>();
                con.CreateTable<Contas>();
                con.CreateTable<Carteiras>();
                con.CreateTable<Recebimentos>();
                con.CreateTable<Parcelas>();
                con.CreateTable<Pagamentos>();
                con.CreateTable<Obras>();
                con.CreateTable<contratos>();
                con.CreateTable<VendasNota>();
                con.CreateTable<ualternativa>();
                con.CreateTable<codigobarras>();
                con.CreateTable<elog>();
                con.CreateTable<conferencia>();
                con.CreateTable<tributacoes>();
                con.CreateTable<vendaassinada>();

                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (CriarDB): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes the database file when it exists. A file that is already missing still counts as
        /// success, with "OK" and true.
        /// </summary>
        public bool ApagarDB()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");

                if (System.IO.File.Exists(LocalDB))
                {
                    System.IO.File.Delete(LocalDB);
                }

                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (CriarDB): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Runs a statement that returns no rows. The text is executed as given, with no bound
        /// parameters, so the caller supplies complete SQL including any literal values.
        /// </summary>
        public bool ExecutarCMD(string query)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Execute(query);
                resultado = "OK";
                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (ExecutarCMD): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Maps each returned row onto retcsaldo by column name. sqlite-net leaves properties with
        /// no matching column at their defaults and ignores columns with no matching property.
        /// </summary>
        public List<retcsaldo> LerDT(string query)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);

                resultado = "OK";
                // resultado is set before the query runs. If the query throws, the catch
                // overwrites it, so "OK" remains only on success; the same pattern appears in most
                // methods below.
                return con.Query<retcsaldo>(query);

            }
            catch (Exception error)
            {
                resultado = "Erro (LerDT): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text. A NULL value or no row at all gives a
        /// null string, and ToString then throws into the catch. The caller gets the same empty
        /// string as for a real empty value and must check resultado to tell them apart.
        /// </summary>
        public string RetornarString(string query)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";

                return con.ExecuteScalar<string>(query).ToString();

            }
            catch (Exception error)
            {
                resultado = "Erro (RetornarString): " + error.Message;
                return "";
            }
        }

        /// <summary>
        /// Returns the first column of the first row as an int. -1 doubles as the error value, so a
        /// query that can legitimately yield -1 is only told apart from a failure by resultado.
        /// </summary>
        public int RetornarInteiro(string query)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";

                return con.ExecuteScalar<int>(query);

            }
            catch (Exception error)
            {
                resultado = "Erro (RetornarInteiro): " + error.Message;
                return -1;
            }
        }

        /// <summary>
        /// Same pattern as RetornarInteiro for a double result, with -1 again marking a failure.
        /// </summary>
        public double RetornarDouble(string query)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";

                return con.ExecuteScalar<double>(query);

            }
            catch (Exception error)
            {
                resultado = "Erro (RetornarInteiro): " + error.Message;
                return -1;
            }
        }

        #endregion


        #region Empresa

        /// <summary>
        /// Inserts the company row as given. Any constraint or mapping failure from Insert is
        /// reported as false, with the message in resultado.
        /// </summary>
        public bool IncluirEmpresa(Empresa emp)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(emp);
                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirEmpresa): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// sqlite-net's Get looks the row up by primary key and throws when no row has that key. A
        /// missing company therefore comes back as null with the error text in resultado.
        /// </summary>
        public Empresa RetornarEmpresa(long fil)
        {
            Empresa vp = new Empresa();
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);

                vp = con.Get<Empresa>(fil);

                resultado = "OK";
                return vp;

            }
            catch (Exception error)
            {
                resultado = "Erro (RetornarEmpresa): " + error.Message;
                return null;
            }
        }

        #endregion

        #region Clientes
        /// <summary>
        /// Looks the client up by primary key. An unknown code makes Get throw, so the result is
        /// null and resultado holds the message.
        /// </summary>
        public Clientes LocalizarUmCliente(long cli)
        {
            Clientes a = new Clientes();
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);

                a = con.Get<Clientes>(cli);
                resultado = "OK";
                return a;
            }
            catch (Exception error)
            {
                resultado = "Erro (LocalizarUmCliente): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Counts clients whose CNPJ equals the trimmed argument, which is bound as a parameter.
        /// Only an exact text match counts, so a number stored with punctuation does not match the
        /// same digits without it. False is returned both when no client has the value and on an
        /// error.
        /// </summary>
        public bool ChecarCPF(string cpf)
        {
            string query = "";
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                query = "SELECT COUNT(Cliente) FROM clientes WHERE (CNPJ = ?);";
                int qtd = con.ExecuteScalar<int>(query, cpf.Trim());
                resultado = "OK";
                if (qtd > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception error)
            {
                resultado = "Erro (ChecarCPF): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Inserts the client as given. Callers that need a local code can take it from PrxCliente
        /// first.
        /// </summary>
        public bool IncluirCliente(Clientes cli)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(cli);
                resultado = "OK";
                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirCliente): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Chooses one of three searches from the filter text. Empty text returns all clients,
        /// numeric text searches by code or CNPJ, and any other text searches by name.
        /// </summary>
        public List<Clientes> ListarClientes(string filtro)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                // A blank filter returns the whole table in table order. A null filter throws at
                // Trim and returns null.
                if (filtro.Trim() == "")
                {
                    return con.Table<Clientes>().ToList<Clientes>();
                }
                else
                {
                    String fil = filtro;
                    object[] parametros = new object[0];
                    // Numeric text is read as a client code, so 123 gives WHERE (Cliente = 123).
                    // When the trimmed text is longer than 10 characters it is taken as a CNPJ
                    // instead, so an 11- or 14-digit value is compared as text against CNPJ.
                    if (f.IsNumeric(fil))
                    {
                        qry = "SELECT * FROM Clientes WHERE (Cliente = " + fil.Trim() + ");";
                        if (fil.Trim().Length > 10)
                        {
                            qry = "SELECT * FROM Clientes WHERE (CNPJ = '" + fil.Trim() + "');";
                        }
                    }
                    else
                    {
                        // Other text searches Nome and Fantasia with each space turned into a
                        // wildcard. "ab cd" becomes %ab%cd%, which matches any name containing ab
                        // followed later by cd; results are sorted by Nome.
                        fil = fil.Replace(" ", "%");
                        fil = "%" + fil + "%";
                        qry = "SELECT * FROM Clientes WHERE ((Nome LIKE ?) OR (Fantasia LIKE ?)) ORDER BY Nome;";
                        parametros = new object[] { fil, fil };
                    }
                    // parametros stays empty for the numeric branches, whose values are already in
                    // the SQL text.
                    return con.Query<Clientes>(qry, parametros).ToList();
                }
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarCliente): " + error.Message;
                return null;
            }

        }

        /// <summary>
        /// Returns clients not created on the device (Novo other than 1) that are marked Atual = 1.
        /// A row with NULL in either column fails the SQL comparison and is left out.
        /// </summary>
        public List<Clientes> ListarClientesAntigos()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";

                qry = "SELECT * FROM Clientes WHERE ((Novo <> 1) AND (Atual = 1));";
                return con.Query<Clientes>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarClienteAntigos): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns only clients with Novo = 1, highest code first.
        /// </summary>
        public List<Clientes> ListarClientesNovos()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";

                qry = "SELECT * FROM Clientes WHERE (Novo = 1) ORDER BY Cliente DESC;";
                return con.Query<Clientes>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarClienteNovos): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Rewrites every editable column of the row whose Cliente equals cli.Cliente. If no row
        /// has that code, nothing changes and the method still returns true.
        /// </summary>
        public bool AtualizarCliente(Clientes cli)
        {
            bool ret;
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");

                con = new SQLiteConnection(LocalDB);
                // CEP, Atual and the key are written into the text. The fourteen text fields are
                // bound to the question marks in order, so the argument list below must follow the
                // same order as this text.
                string qry = "UPDATE Clientes SET Nome=?, Fantasia=?, CNPJ=?, IE=?, CEP=" + cli.CEP.ToString()
                    + ", Logradouro=?, Numero=?, Complemento=?, Bairro=?, Cidade=?, UF=?, Fone1=?, Fone2=?, EMail=?, Preco=?, Atual = "
                    + cli.Atual.ToString() + " WHERE (Cliente = " + cli.Cliente.ToString() + ");"
                    ;
                // Every bound field is trimmed, so a null one throws here before anything is
                // written, and the update is reported as false.
                con.Execute(qry, cli.Nome.Trim(), cli.Fantasia.Trim(), cli.CNPJ.Trim(), cli.IE.Trim(),
                    cli.Logradouro.Trim(), cli.Numero.Trim(), cli.Complemento.Trim(), cli.Bairro.Trim(),
                    cli.Cidade.Trim(), cli.UF.Trim(), cli.Fone1.Trim(), cli.Fone2.Trim(), cli.EMail.Trim(), cli.Preco.Trim());
                resultado = "OK";
                ret = true;
            }
            catch (Exception error)
            {
                resultado = "Erro (AtualizarCliente): " + error.Message;
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// sqlite-net deletes by the object's primary key. An object whose key matches no row
        /// deletes nothing and still returns true.
        /// </summary>
        public bool ExcluirCliente(Clientes cli)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Delete(cli);
                resultado = "OK";

                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (ExcluirCliente): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Gives the next client code in the local range. The code is MAX(Cliente) + 1, lifted by
        /// 99000000 while it is below that value, so locally created codes start at or above
        /// 99000000.
        /// </summary>
        public long PrxCliente()
        {
            long ult = -1;
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                ult = con.ExecuteScalar<long>("SELECT MAX(Cliente) FROM Clientes;");
                ult++;
                // With a maximum of 57 the sum is 58, which becomes 99000058. With a maximum of
                // 99000058 the result is 99000059 and is left unchanged.
                if (ult < 99000000)
                {
                    ult = ult + 99000000;
                }

                resultado = "OK";
                return ult;

            }
            catch (Exception error)
            {
                resultado = "Erro (PrxCliente): " + error.Message;
                return -1;
            }
        }

        #endregion

        #region Produtos
        /// <summary>
        /// Inserts into Contas even though it sits among the product methods.
        /// </summary>
        public bool IncluirConta(Contas cta)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(cta);
                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirConta): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Inserts the product as given. Failures come back as false with the message in resultado.
        /// </summary>
        public bool IncluirProduto(Produtos pro)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(pro);
                resultado = "OK";
                return true;


            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirProdutos): " + error.Message;
                return false;
            }
        }


        /// <summary>
        /// Updates only prices, availability and the two image fields of the row whose Produto
        /// matches. If no row matches, nothing changes and true is still returned.
        /// </summary>
        public bool AtualizarProduto(Produtos pro)
        {
            try
            {

                String query = "";
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);

                // Numbers are placed in the text with a fixed number of decimals. A comma
                // separator from the current culture is replaced by a dot so SQLite reads a
                // number: 12.5 formatted under a comma culture gives 12,50, which is written as
                // 12.50. The format has no group separator, so only the decimal mark is affected.
                // Prices are rounded to 2 places and Disponivel to 3.
                query = "UPDATE Produtos SET Preco1=" + pro.Preco1.ToString("0.00").Replace(",", ".") + ", Preco2=" +
                    pro.Preco2.ToString("0.00").Replace(",", ".") + ", Disponivel=" + pro.Disponivel.ToString("0.000").Replace(",", ".") +
                    ", Imagem=?, Image1=? WHERE (Produto = " + pro.Produto.ToString() + ");";

                // Null image values are stored as empty text.
                con.Execute(query, pro.Imagem ?? "", pro.Image1 ?? "");
                resultado = "OK";

                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (AtualizarProduto): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Chooses a search from the filter text, in the same way as ListarClientes, but here the
        /// searches are by code, barcode or description.
        /// </summary>
        public List<Produtos> ListarProdutos(string filtro)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                // A blank filter returns every product sorted by Descricao.
                if (filtro.Trim() == "")
                {
                    qry = "SELECT * FROM Produtos ORDER BY Descricao;";
                    return con.Query<Produtos>(qry).ToList();
                }
                else
                {
                    String fil = filtro;
                    object[] parametros = new object[0];
                    if (f.IsNumeric(fil))
                    {
                        // The length test uses the untrimmed text. More than 7 characters searches
                        // by product code or barcode through an inner join with codigobarras. Only
                        // products with at least one barcode row come back from this branch, and a
                        // product appears once for each joined row that satisfies the condition.
                        if (fil.Length > 7)
                        {
                            qry = "SELECT p.* FROM Produtos p INNER JOIN codigobarras c ON p.Produto = c.produto WHERE ((p.Produto = " + fil.Trim() + ") OR (c.cbarra = '" + fil.Trim() + "')) ORDER BY p.Descricao;";
                        }
                        else
                        {
                            // Up to 7 characters is treated as a product code only.
                            qry = "SELECT * FROM Produtos WHERE (Produto = " + fil + ");";
                        }
                    }
                    else
                    {
                        // Other text matches Descricao or Grupo with spaces turned into wildcards.
                        // LIMIT 0,100 returns at most the first 100 matches in Descricao order.
                        fil = fil.Replace(" ", "%");
                        fil = "%" + fil + "%";
                        qry = "SELECT * FROM Produtos WHERE ((Descricao LIKE ?) OR (Grupo LIKE ?)) ORDER BY Descricao LIMIT 0,100;";
                        parametros = new object[] { fil, fil };
                    }
                    return con.Query<Produtos>(qry, parametros).ToList();
                }
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarProdutos): " + error.Message;
                return null;
            }

        }

        /// <summary>
        /// Returns a list holding at most one product: the one at zero-based position posicao, in
        /// Produto order, among those that match the optional group and description. Together with
        /// QtosProdutosGrupo, this lets a caller step through matches one at a time. posicao 0
        /// gives the first match, 4 gives the fifth, and a position at or past the count gives an
        /// empty list.
        /// </summary>
        public List<Produtos> ListarProdutosGrupo(string filtro, int posicao, string descricao)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                object[] parametros = new object[0];
                // An empty group means no group condition. An empty description means no LIKE
                // condition, which leaves four combinations handled in the branches below.
                if (filtro.Trim() == "")
                {


                    if (descricao.Trim() == "")
                    {
                        qry = "SELECT * FROM Produtos ORDER BY Produto LIMIT " + posicao.ToString() + ",1;";
                    }
                    else
                    {
                        String des = descricao.Trim();
                        des = des.Replace(" ", "%");
                        des = "%" + des + "%";
                        // The description is matched with each space turned into a wildcard, as in
                        // ListarProdutos, while posicao goes straight into the LIMIT offset.
                        qry = "SELECT * FROM Produtos WHERE (Descricao LIKE ?) ORDER BY Produto LIMIT " + posicao.ToString() + ",1;";
                        parametros = new object[] { des };

                    }
                    return con.Query<Produtos>(qry, parametros).ToList();

                }
                else
                {
                    String gru = filtro.Trim();
                    if (descricao.Trim() == "")
                    {
                        // The group is compared exactly against Grupo, with no wildcards.
                        qry = "SELECT * FROM Produtos WHERE (Grupo = ?) ORDER BY Produto LIMIT " + posicao.ToString() + ",1;";
                        parametros = new object[] { gru };

                    }
                    else
                    {
                        String des = descricao.Trim();
                        des = des.Replace(" ", "%");
                        des = "%" + des + "%";
                        qry = "SELECT * FROM Produtos WHERE ((Grupo = ?) AND (Descricao LIKE ?)) ORDER BY Produto LIMIT " + posicao.ToString() + ",1;";
                        parametros = new object[] { gru, des };
                    }
                    return con.Query<Produtos>(qry, parametros).ToList();
                }
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarProdutosGrupos): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Counts the products that ListarProdutosGrupo can return for the same group and search
        /// text, so that its last offset is the count less one.
        /// </summary>
        public int QtosProdutosGrupo(string filtro, string descricao)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                String des = "%" + descricao.Trim().Replace(" ", "%") + "%";
                // Each optional test reads (? = '') OR condition. An empty trimmed group makes the
                // first half true, so the group is ignored, which mirrors the branches of
                // ListarProdutosGrupo. With an empty group and the description "ab cd", the
                // arguments are '', '', 'ab cd', '%ab%cd%', and the method counts every product
                // whose Descricao matches %ab%cd%.
                qry = "SELECT COUNT(*) FROM Produtos WHERE ((? = '') OR (Grupo = ?)) AND ((? = '') OR (Descricao LIKE ?));";
                return con.ExecuteScalar<int>(qry, filtro.Trim(), filtro.Trim(), descricao.Trim(), des);
            }
            catch (Exception error)
            {
                resultado = "Erro (QtosProdutosGrupo): " + error.Message;
                return 0;
            }
        }

        /// <summary>
        /// Loads every product's code into objects and counts them in memory. It returns 0 both for
        /// an empty table and on error.
        /// </summary>
        public int QtosProdutos()
        {
            int num = 0;
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT Produto FROM Produtos;";
                List<Produtos> pr = con.Query<Produtos>(qry).ToList();
                num = pr.Count;

                return num;
            }
            catch (Exception error)
            {
                resultado = "Erro (QtosProdutos): " + error.Message;
                return 0;
            }
        }

        /// <summary>
        /// Looks the product up by primary key. An unknown code makes Get throw, so the result is
        /// null.
        /// </summary>
        public Produtos LocalizarUmProduto(long pro)
        {
            Produtos produto = new Produtos();
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);

                produto = con.Get<Produtos>(pro);
                resultado = "OK";
                return produto;
            }
            catch (Exception error)
            {
                resultado = "Erro (LocalizarUmProduto): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns all Grade rows for one product code, in table order.
        /// </summary>
        public List<Grade> ListaGrade(long filtro)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM Grade WHERE (Produto = " + filtro.ToString() + ");";
                return con.Query<Grade>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (Lista Grade): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Inserts one Grade row as given.
        /// </summary>
        public bool IncluirGrade(Grade gr)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(gr);
                resultado = "OK";
                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirGrade): " + error.Message;
                return false;
            }
        }

        #endregion



        #region Vendas
        /// <summary>
        /// Returns the items of one sale, selected by IdVenda, in table order.
        /// </summary>
        public List<VendasItens> ListarItens(long filtro)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM VendasItens WHERE (IdVenda = " + filtro.ToString() + ");";
                return con.Query<VendasItens>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarItens): " + error.Message;
                return null;
            }

        }

        /// <summary>
        /// Returns every sale item of every sale. BackupBB uses it.
        /// </summary>
        public List<VendasItens> ListarItensGeral()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM VendasItens;";
                return con.Query<VendasItens>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarItens): " + error.Message;
                return null;
            }

        }

        /// <summary>
        /// Returns every sale, newest IdVenda first. BackupBB uses it.
        /// </summary>
        public List<Vendas> ListarVendas()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM Vendas ORDER BY IdVenda DESC;";
                return con.Query<Vendas>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarVendas): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns only sales that have a VendasNota row. Because of the inner join, a sale with
        /// several note rows appears once per row.
        /// </summary>
        public List<Vendas> ListarVendasF()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT v.* FROM Vendas v INNER JOIN VendasNota n ON v.IdVenda = n.IdVenda ORDER BY v.IdVenda DESC;";
                return con.Query<Vendas>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarVendas): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns sales with Troca = 0, oldest first. Together with ListarVendasEnviadas this
        /// splits the table, except for rows with NULL Troca, which appear in neither list.
        /// </summary>
        public List<Vendas> ListarVendasNovas()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM Vendas WHERE (Troca = 0) ORDER BY IdVenda;";
                return con.Query<Vendas>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarVendasNovas): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns sales with any non-zero Troca, in IdVenda order.
        /// </summary>
        public List<Vendas> ListarVendasEnviadas()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";

                qry = "SELECT * FROM Vendas WHERE (Troca <> 0) ORDER BY IdVenda;";
                return con.Query<Vendas>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarVendasEnviadas): " + error.Message;
                return null;
            }
        }


        /// <summary>
        /// Returns each distinct Grupo value once, in no guaranteed order.
        /// </summary>
        public List<GruposRow> ListarGrupos()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";

                qry = "SELECT DISTINCT Grupo FROM produtos;";
                return con.Query<GruposRow>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarGrupos): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Looks the sale up by primary key. An unknown IdVenda makes Get throw, so the result is
        /// null.
        /// </summary>
        public Vendas LocalizarUmaVenda(long ven)
        {
            Vendas vd = new Vendas();
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);

                vd = con.Get<Vendas>(ven);
                resultado = "OK";
                return vd;
            }
            catch (Exception error)
            {
                resultado = "Erro (LocalizarUmaVenda): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Reads MAX(IdVenda) as text and adds 1, so 41 gives 42. Whenever f.IsNumeric does not
        /// accept the text, numbering starts at 1. Unlike PrxCliente, no 99000000 offset is
        /// applied.
        /// </summary>
        public long PrxVenda()
        {
            String maximo = "";
            long num = -1;
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                maximo = con.ExecuteScalar<string>("SELECT MAX(IdVenda) FROM Vendas;");
                if (f.IsNumeric(maximo))
                {
                    // Convert.ToInt32 throws for values beyond the int range or text it cannot
                    // parse as an integer. Either case is caught and returns -1.
                    num = Convert.ToInt32(maximo) + 1;
                }
                else
                {
                    num = 1;
                }

                resultado = "OK";
                return num;
            }
            catch (Exception error)
            {
                resultado = "Erro (PrxVenda): " + error.Message;
                return -1;
            }
        }

        /// <summary>
        /// Before inserting, it changes the caller's object, so the changes stay visible after the
        /// call even if Insert fails. Any Data on or before 2010-01-01, including an unset
        /// DateTime, is replaced with the current time. nota is cleared and registro is set to 0.
        /// </summary>
        public bool IncluirVenda(Vendas vnd)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                if (vnd.Data <= DateTime.Parse("2010-01-01"))
                {
                    vnd.Data = DateTime.Now;
                }
                vnd.nota = "";
                vnd.registro = 0;
                con.Insert(vnd);
                resultado = "OK";
                return true;



            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirVenda): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Overwrites the header fields of the sale whose IdVenda matches. If no row matches,
        /// nothing changes and true is still returned.
        /// </summary>
        public bool AtualizarVendas(Vendas vnd)
        {
            try
            {
                String qry = "";
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");

                con = new SQLiteConnection(LocalDB);
                // Drops the time of day by formatting the date as dd/MM/yyyy and parsing it back.
                // Parse uses the current culture, so this relies on that culture reading the day
                // before the month.
                DateTime da = DateTime.Parse(vnd.Data.ToString("dd/MM/yyyy"));
                // Data is written as Ticks, the form sqlite-net uses by default for DateTime
                // columns, so it reads back as midnight of that day. Amounts use two decimals with
                // a dot. Setting Troca to False puts the sale back among ListarVendasNovas.
                qry = "UPDATE vendas SET Data = " + da.Ticks.ToString() + ", Cliente = " + vnd.Cliente.ToString()
                    + ", VlrMerc = " + vnd.VlrMerc.ToString("0.00").Replace(",", ".") + ", VlrFrete = " + vnd.VlrFrete.ToString("0.00").Replace(",", ".")
                    + ", VlrDesconto = " + vnd.VlrDesconto.ToString("0.00").Replace(",", ".") + ", VlrTotal = " + vnd.VlrTotal.ToString("0.00").Replace(",", ".")
                    + ", FormaPagto = ?, Obs = ?, Troca = False, Obra = " + vnd.Obra.ToString()
                    + ", uid = ? WHERE (IdVenda = " + vnd.IdVenda.ToString() + ");";

                // FormaPagto, Obs and uid are trimmed, so a null in any of them throws and the
                // method returns false.
                con.Execute(qry, vnd.FormaPagto.Trim(), vnd.Obs.Trim(), vnd.uid.Trim());
                con.Execute(qry, vnd.FormaPagto.Trim(), vnd.Obs.Trim(), vnd.uid.Trim());
                resultado = "OK";

                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (AtualizarVendas): " + error.Message;
                return false;                
            }
        }

        /// <summary>
        /// Same numbering as PrxVenda, but over IdItem in VendasItens: the maximum plus 1, 1 when
        /// f.IsNumeric rejects the text, and -1 on error.
        /// </summary>
        public long PrxItem()
        {
            String maximo = "";
            long num = -1;
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                maximo = con.ExecuteScalar<string>("SELECT MAX(IdItem) FROM VendasItens;");
                if (f.IsNumeric(maximo))
                {
                    num = Convert.ToInt32(maximo) + 1;
                }
                else
                {
                    num = 1;
                }

                resultado = "OK";
                return num;
            }
            catch (Exception error)
            {
                resultado = "Erro (PrxItem): " + error.Message;
                return -1;
            }
        }

        /// <summary>
        /// Inserts one sale item as given.
        /// </summary>
        public bool IncluirItem(VendasItens ite)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(ite);
                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirItem): " + error.Message;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Sums Total over the items of one sale. An error returns 0.
        /// </summary>
        public double TotalItens(long pedido)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                double tot = con.ExecuteScalar<double>("SELECT SUM(Total) FROM VendasItens WHERE (IdVenda = " + pedido.ToString() + ");");

                resultado = "OK";
                return tot;
            }
            catch (Exception error)
            {
                resultado = "Erro (TotalItens): " + error.Message;
                return 0;
            }

        }

        /// <summary>
        /// Returns the name of the second table in alphabetical order from sqlite_master, since
        /// LIMIT 1,1 skips one row. On error it returns the message itself rather than an empty
        /// value.
        /// </summary>
        public String teste()
        {
            String nome = "";
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                nome = con.ExecuteScalar<String>("SELECT name FROM sqlite_master WHERE type='table' ORDER BY name LIMIT 1,1;");
                resultado = "OK";

                return nome;
            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirCliente): " + error.Message;
                return error.Message;
            }
        }

        #region Contas_Carteiras etc
        /// <summary>
        /// Inserts one wallet row as given.
        /// </summary>
        public bool IncluirCarteira(Carteiras ite)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(ite);
                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirCarteira): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Looks the wallet up by primary key. An unknown key makes Get throw, so the result is
        /// null.
        /// </summary>
        public Carteiras LocalizarUmaCarteira(long car)
        {
            Carteiras carteira = new Carteiras();
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);

                carteira = con.Get<Carteiras>(car);
                resultado = "OK";
                return carteira;
            }
            catch (Exception error)
            {
                resultado = "Erro (LocalizarUmaCarteira): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns every wallet sorted by Carteira.
        /// </summary>
        public List<Carteiras> ListarCarteiras()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM Carteiras ORDER BY Carteira;";
                return con.Query<Carteiras>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarCarteiras): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Looks the account up by primary key. An unknown id makes Get throw, so the result is
        /// null.
        /// </summary>
        public Contas LocalizarUmaConta(long id)
        {
            Contas conta = new Contas();
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);

                conta = con.Get<Contas>(id);
                resultado = "OK";
                return conta;
            }
            catch (Exception error)
            {
                resultado = "Erro (LocalizarUmaCarteira): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// With cli 0, returns every account unfiltered and unsorted. Otherwise it returns only
        /// that client's accounts with Status 'A', earliest Vencto first.
        /// </summary>
        public List<Contas> ListarContas(long cli)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                if (cli == 0)
                {
                    qry = "SELECT * FROM Contas;";
                    return con.Query<Contas>(qry).ToList();
                }
                qry = "SELECT * FROM Contas WHERE ((Cliente = " + cli.ToString() + ") AND (Status = 'A')) ORDER BY Vencto;";
                return con.Query<Contas>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarContas): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Sums VlrSaldo - VlrPago over all of the client's accounts, whatever their Status.
        /// Accounts of 100 with 30 paid and 50 with 50 paid give 70 + 0 = 70. An error returns 0.
        /// </summary>
        public double TotalAberto(long cli)
        {
            double vlr = 0;
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";

                qry = "SELECT SUM(VlrSaldo - VlrPago) AS Total FROM Contas WHERE (Cliente = " + cli.ToString() + ");";
                vlr = con.ExecuteScalar<double>(qry);
                return vlr;
            }
            catch (Exception error)
            {
                resultado = "Erro (TotalAberto): " + error.Message;
                return 0;
            }
        }

        /// <summary>
        /// Inserts one receipt row as given.
        /// </summary>
        public bool IncluirRecbto(Recebimentos ite)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(ite);
                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirRecbto): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns every receipt in table order.
        /// </summary>
        public List<Recebimentos> ListarRecbtos()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM Recebimentos;";
                return con.Query<Recebimentos>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarRecbtos): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Pairs each receipt with its account through Recebimentos.id = Contas.Id, then with the
        /// account's client. The alias puts the client's name in the Cliente column of VerRecbtos.
        /// Receipts whose account or client is absent are left out by the inner joins. Rows are
        /// sorted by name, date, then id.
        /// </summary>
        public List<VerRecbtos> RecbtosRealizados()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT r.id, c.Nome AS Cliente, r.data, r.Valor, r.uid FROM Recebimentos r INNER JOIN Contas t ON r.id = t.Id " +
                    "INNER JOIN Clientes c ON t.Cliente = c.Cliente ORDER BY c.Nome, r.data, r.id;";
                return con.Query<VerRecbtos>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (RecbtosRealizados): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Inserts one payment row as given.
        /// </summary>
        public bool IncluirPagto(Pagamentos pg)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(pg);
                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirPagto): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the payments recorded for one sale number.
        /// </summary>
        public List<Pagamentos> ListarPagamentos(long v)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM Pagamentos WHERE (venda = " + v.ToString() + ");";
                return con.Query<Pagamentos>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarPagamentos): " + error.Message;
                return null;
            }
        }


        /// <summary>
        /// Returns every payment. BackupBB uses it.
        /// </summary>
        public List<Pagamentos> ListarPagamentosGeral()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM Pagamentos;";
                return con.Query<Pagamentos>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarPagamentos): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// The left join keeps every payment. A NULL b.IdVenda marks a payment whose venda matches
        /// no row in Vendas, so only those payments are returned.
        /// </summary>
        public List<Pagamentos> ListarPagamentosOrfaos()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT a.* FROM Pagamentos a LEFT JOIN Vendas b ON a.venda = b.Idvenda WHERE (b.IdVenda IS NULL);";
                return con.Query<Pagamentos>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarPagamentosOrfaos): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Inserts one installment row as given.
        /// </summary>
        public bool IncluirParcela(Parcelas par)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(par);
                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirPaarcela): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns every installment, earliest vencto first.
        /// </summary>
        public List<Parcelas> ListarParcelas()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM Parcelas ORDER BY vencto;";
                return con.Query<Parcelas>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarParcelas): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Inserts one work row as given.
        /// </summary>
        public bool IncluirObra(Obras o)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(o);
                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirObra): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the works of one client in Id order.
        /// </summary>
        public List<Obras> ListarObras(long cl)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM Obras WHERE (cliente = " + cl.ToString() + ") ORDER BY Id;";
                return con.Query<Obras>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarObras): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns works with nova = 1. Together with ListarObrasVelhas this splits the table,
        /// except for rows with NULL nova, which appear in neither list.
        /// </summary>
        public List<Obras> ListarObrasNovas()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM Obras WHERE (nova = 1) ORDER BY Id;";
                return con.Query<Obras>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarObrasNovas): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns works whose nova is set and is not 1.
        /// </summary>
        public List<Obras> ListarObrasVelhas()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM Obras WHERE (nova <> 1) ORDER BY Id;";
                return con.Query<Obras>(qry).ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (ListarObrasVelhas): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Looks the work up by primary key. An unknown id makes Get throw, so the result is null.
        /// </summary>
        public Obras LocalizarUmaObra(long o)
        {
            Obras op = new Obras();
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);

                op = con.Get<Obras>(o);
                resultado = "OK";
                return op;
            }
            catch (Exception error)
            {
                resultado = "Erro (LocalizarUmaObra): " + error.Message;
                return null;
            }
        }



        /// <summary>
        /// Rewrites nine text columns of the work whose id matches. The arguments are trimmed and
        /// follow the placeholder order. A null field throws, and the update is reported as false.
        /// </summary>
        public bool AtualizarObras(Obras o)
        {
            try
            {
                string qry = "";

                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                qry = "UPDATE Obras SET descricao=?, endereco=?, numero=?, complemento=?, bairro=?, cidade=?, uf=?, contrato=?, pedido=? WHERE (id = " + o.id.ToString() + ");";

                con.Execute(qry, o.descricao.Trim(), o.endereco.Trim(), o.numero.Trim(), o.complemento.Trim(), o.bairro.Trim(),
                    o.cidade.Trim(), o.uf.Trim(), o.contrato.Trim(), o.pedido.Trim());
                resultado = "OK";

                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (AtualizarObras): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Same numbering as PrxCliente, over Obras.id: MAX + 1, lifted by 99000000 while below it.
        /// With a maximum of 12 the result is 99000013.
        /// </summary>
        public long PrxObra()
        {
            long ult = -1;
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                ult = con.ExecuteScalar<long>("SELECT MAX(id) FROM Obras;");
                ult++;
                if (ult < 99000000)
                {
                    ult = ult + 99000000;
                }

                resultado = "OK";
                return ult;

            }
            catch (Exception error)
            {
                resultado = "Erro (PrxObra): " + error.Message;
                return -1;
            }
        }

        /// <summary>
        /// Inserts one contract row as given.
        /// </summary>
        public bool IncluirContrato(contratos cc)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(cc);
                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirContrato): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the first contract for the order, in contrato order. With no match, indexing [0]
        /// throws, which becomes null plus the message in resultado. The same pattern is used by
        /// LocalizarNota, LocalizarAlternativa, the LocalizarTrib methods and LerAssinatura.
        /// </summary>
        public contratos LocalizarUmContrato(long pedido)
        {


            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM contratos WHERE (pedido = " + pedido.ToString() + ") ORDER BY contrato;";
                return con.Query<contratos>(qry).ToList()[0];

            }
            catch (Exception error)
            {
                resultado = "Erro (LocalizarContrato): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Inserts one note row for a sale as given.
        /// </summary>
        public bool IncluirNota(VendasNota vnt)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(vnt);
                resultado = "OK";
                return true;

            }
            catch (Exception error)
            {
                resultado = "Erro (IncluirNota): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the note row of one sale. It returns null when the sale has none.
        /// </summary>
        public VendasNota LocalizarNota(long pedido)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM VendasNota WHERE (IdVenda = " + pedido.ToString() + ") ORDER BY IdVenda;";
                return con.Query<VendasNota>(qry).ToList()[0];

            }
            catch (Exception error)
            {
                resultado = "Erro (LocalizarNota): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Inserts one ualternativa row as given.
        /// </summary>
        public bool IncluirAlternativa(ualternativa dados)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(dados);
                resultado = "OK";
                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (U.Alternativa): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the first ualternativa row for the product, in table order, since the query has
        /// no ORDER BY.
        /// </summary>
        public ualternativa LocalizarAlternativa(long prod)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM ualternativa WHERE (produto = " + prod.ToString() + ");";
                return con.Query<ualternativa>(qry).ToList()[0];

            }
            catch (Exception error)
            {
                resultado = "Erro (Localizar Alter.): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Inserts one barcode row as given.
        /// </summary>
        public bool IncluirCBarra(codigobarras cb)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(cb);
                resultado = "OK";
                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (C.Barras): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Looks up a trimmed barcode through a bound parameter. When several rows share the code,
        /// the first in table order wins. A code that is not found gives null with its own
        /// not-found text in resultado, so callers can tell it apart from an error, which uses the
        /// usual prefix.
        /// </summary>
        public codigobarras LocalizarCBarra(string cb)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM codigobarras WHERE (cbarra = ?);";
                var ret = con.Query<codigobarras>(qry, cb.Trim()).ToList();
                if (ret.Count > 0)
                {
                    return ret[0];
                }
                resultado = "Código não localizado!!!";
                return null;
            }
            catch (Exception error)
            {
                resultado = "Erro (Localizar C.Barras): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns every barcode row.
        /// </summary>
        public List<codigobarras> ListarCBarras()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM codigobarras;";
                var ret = con.Query<codigobarras>(qry).ToList();

                return ret;
            }
            catch (Exception error)
            {
                resultado = "Erro (Localizar C.Barras): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Inserts one log entry as given.
        /// </summary>
        public bool IncluirLog(elog dados)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(dados);
                resultado = "OK";
                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (elog): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Treats data as a prefix of hora, with LIKE data%. Only rows whose hora text begins with
        /// the same characters, in the same date format, are returned, in id order.
        /// </summary>
        public List<elog> ListarLogs(string data)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT * FROM elog WHERE (hora LIKE ?) ORDER BY id;";
                return con.Query<elog>(qry, data.Trim() + "%").ToList();
            }
            catch (Exception error)
            {
                resultado = "Erro (Listar elogs): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Builds one line per sale that has both a client row and a note row. Sales missing either
        /// are left out by the inner joins. The aliases name the LinhaNota properties the columns
        /// are mapped onto.
        /// </summary>
        public List<LinhaNota> ListarNotas()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "SELECT v.IdVenda AS venda, v.Cliente as cliente, c.Nome, v.Data as data, v.VlrTotal as valor, n.modelo FROM " +
                    " Vendas v INNER JOIN Clientes c ON v.Cliente = c.Cliente INNER JOIN VendasNota n " +
                    "ON v.IdVenda = n.IdVenda ORDER BY v.IdVenda;";
                var ret = con.Query<LinhaNota>(qry).ToList();

                return ret;
            }
            catch (Exception error)
            {
                resultado = "Erro (Listar notas): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Inserts one conferencia row as given.
        /// </summary>
        public bool IncluirConferencia(conferencia conf)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                con.Insert(conf);
                resultado = "OK";
                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (conferencia): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Removes every conferencia row whose Qtde is 0 and keeps the rest.
        /// </summary>
        public bool ExcluirConferenciaZero()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                qry = "DELETE FROM conferencia WHERE Qtde = 0;";
                con.Execute(qry);
                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (z.conferencia): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Inserts one tax rule as given.
        /// </summary>
        public bool IncluirTributacoes(tributacoes trib)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";
                con.Insert(trib);
                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (tribs): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Empties the tributacoes table. On success resultado keeps its previous value.
        /// </summary>
        public bool LimparTributacoes()
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                qry = "DELETE FROM tributacoes;";
                con.Execute(qry);
                return true;
            }
            catch (Exception error)
            {
                resultado = "Apagando (tribs): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Finds the first rule whose ncmini..ncmfim range contains the trimmed ncm and that
        /// matches operacao and Destino. With no match it returns null, and resultado keeps its
        /// previous value unless an exception occurred.
        /// </summary>
        public tributacoes LocalizarTribPorNCM(String operacao, String destino, String ncm)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                qry = "SELECT * FROM tributacoes WHERE ((? BETWEEN ncmini AND ncmfim) AND (operacao = ?) AND (Destino = ?));";
                return con.Query<tributacoes>(qry, ncm.Trim(), operacao.Trim(), destino.Trim()).ToList()[0];
            }
            catch (Exception error)
            {
                resultado = "Lendo (tribs ncm): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Finds the first rule tied to one product code for the given operation and destination. A
        /// missing rule returns null.
        /// </summary>
        public tributacoes LocalizarTribPorProduto(String operacao, String destino, long produto)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                qry = "SELECT * FROM tributacoes WHERE ((produto = " + produto.ToString() + ") AND (operacao = ?) AND (Destino = ?));";
                return con.Query<tributacoes>(qry, operacao.Trim(), destino.Trim()).ToList()[0];
            }
            catch (Exception error)
            {
                resultado = "Lendo (tribs prod): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Picks a general rule (produto = 0) for the operation and destination. substituido
        /// decides which cfop group qualifies, and the lowest id among the matches is returned.
        /// </summary>
        public tributacoes LocalizarTributacao(String operacao, String destino, bool substituido)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                qry = "SELECT * FROM tributacoes WHERE ((operacao = ?) AND (Destino = ?) AND (produto = 0)";
                if (substituido)
                {
                    // With substituido, a rule qualifies when its cfop starts with 54 and ends
                    // with 1, or starts with 64, 14 or 24. Otherwise the exact complement applies.
                    // A NULL cfop fails both LIKE and NOT LIKE, so such rows match neither case.
                    qry += " AND ((cfop LIKE '54%1') OR (cfop LIKE '64%') OR (cfop LIKE '14%') OR (cfop LIKE '24%'))";
                }
                if (!substituido)
                {
                    qry += " AND ((cfop NOT LIKE '54%1') AND (cfop NOT LIKE '64%') AND (cfop NOT LIKE '14%') AND (cfop NOT LIKE '24%'))";
                }
                // Closes the parenthesis opened right after WHERE. Without it the built text would
                // not parse.
                qry += ") ORDER BY id;";
                return con.Query<tributacoes>(qry, operacao.Trim(), destino.Trim()).ToList()[0];
            }
            catch (Exception error)
            {
                resultado = "Lendo (tribs): " + error.Message;
                return null;
            }
        }

        /// <summary>
        /// Inserts one signature row for a sale as given.
        /// </summary>
        public bool IncluirAssinatura(vendaassinada ass)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                resultado = "OK";

                con.Insert(ass);
                return true;
            }
            catch (Exception error)
            {
                resultado = "Erro (ass): " + error.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the first signature row for the sale. It returns null when none exists, and on
        /// success resultado is not updated.
        /// </summary>
        public vendaassinada LerAssinatura(long venda)
        {
            try
            {
                LocalDB = System.IO.Path.Combine(folder, "janusrs.db");
                con = new SQLiteConnection(LocalDB);
                qry = "SELECT * FROM vendaassinada WHERE (IdVenda = " + venda.ToString() + ");";
                return con.Query<vendaassinada>(qry).ToList()[0];
            }
            catch (Exception error)
            {
                resultado = "Lendo (ass): " + error.Message;
                return null;
            }
        }
        #endregion
    }

}
