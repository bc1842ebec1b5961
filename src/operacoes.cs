/*
 * Sends data recorded on the device to a remote server: clients, their obras (clientescc rows),
 * quotes (orcamentos) and sales with their items, stock movements, receivables and cash entries.
 * Each server statement is SQL text that publico.TextoTo64 encodes and that is wrapped in a JSON
 * envelope whose tipo is EXECUTAR (one statement), LERDADOS (a query) or TRANSACAO (several
 * statements joined by "_#_"). LERDADOS replies carry base64 XSD and XML, which
 * publico.MontarTabela turns back into a DataTable. After each server write, the local store
 * reached through MeuDB is rewritten so local rows carry the server's ids and are flagged as sent.
 * The methods share the static erro, qry and result fields. ExportarClientes must run before the
 * sale exports, because sales whose local client is still flagged Novo are skipped.
 */
using Android.Content;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace DaltaTro
{
    public static class operacoes
    {
        /// <summary>
        /// Status text left for the caller. Any early return sets it to an error message, and a
        /// full run overwrites it with a count such as "5 clientes exportados.". Being static, it
        /// always holds whatever the most recent export wrote last.
        /// </summary>
        public static string erro = "";
        /// <summary>
        /// Last SQL text built by any method here. ExportarPedidos appends it to some of its error
        /// messages, so after a failure it shows the statement being assembled when things stopped.
        /// </summary>
        public static string qry = "";
        /// <summary>
        /// Outcome of the latest API round trip. It is true only if the wrapped AcessarApi call
        /// finished within publico.espera and also reported success.
        /// </summary>
        public static bool result = false;

        /// <summary>
        /// Prepares text for a single-quoted SQL literal by doubling backslashes and then single
        /// quotes; for example a'b\c becomes a''b\\c. Every caller in this class applies it to a
        /// value that has already been trimmed.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            // Null is handed back unchanged rather than converted to an empty string.
            if (valor == null)
            {
                return valor;
            }
            return valor.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Pushes edited clients as UPDATEs, then inserts new clients under ids that follow the
        /// server's current maximum. New clients whose document already exists on the server are
        /// merged into that server record. Then it pushes edited obras and inserts new ones. Local
        /// sales, obras and client rows are renumbered to the server ids as it goes. rota is
        /// written into each inserted client, and sovend adds a clientesporvendedor link for
        /// publico.vendedor.
        /// </summary>
        public static async Task ExportarClientes(Context contexto, long rota, bool sovend)
        {
            // Next server id to hand out. The client phase reads it from MAX(Cliente), and the
            // new-obras phase later reuses it for clientescc Id values.
            long r1 = 0;
            // Name of the client being processed. Together with Gravado (its CNPJ), it only serves
            // to make error messages identify the record.
            string Consultado = "";
            string Gravado = "";
            // Text of the last insert failure. It is only shown if the obras phase later throws,
            // because only that catch appends it to erro.
            string falhas = "";
            DataTable dtc = null;
            // Cleared when a new client is found to already exist on the server, so the INSERT
            // branch is skipped for it.
            bool incluir = false;
            Clientes objeto;
            Obras obra;

            // Handle to the on-device database. Every local read, write and renumbering in this
            // method goes through it, and ExecutarCMD or a null list reports its problem in
            // ClasseLocal.resultado.
            Resources.DataHelper.MeuDB ClasseLocal = new Resources.DataHelper.MeuDB();
            DataTable tab = null;
            List<Clientes> vtlocs = new List<Clientes>();

            List<Obras> vtobrasV;

            try
            {
                // Clients already known to the server whose local edits need to be sent. Each is
                // pushed as an UPDATE keyed on its Cliente id.
                vtlocs = ClasseLocal.ListarClientesAntigos();

                // A null list means the local read itself failed. That ends the whole export
                // before any server traffic.
                if (vtlocs == null)
                {
                    erro = ClasseLocal.resultado;
                    publico.gravarelog("comunic", ClasseLocal.resultado, ClasseLocal.resultado);
                    return;
                }

                for (int cont = 0; cont < vtlocs.Count; cont++)
                {
                    // The per-client try lets one bad record be logged and skipped while the loop
                    // continues. API failures inside it still return from the whole method.
                    try
                    {

                        // Documents and phones go through LimparNumeros before the length limits
                        // below, so those limits apply to the cleaned text.
                        vtlocs[cont].CNPJ = publico.LimparNumeros(vtlocs[cont].CNPJ);
                        vtlocs[cont].IE = publico.LimparNumeros(vtlocs[cont].IE);
                        vtlocs[cont].Fone1 = publico.LimparNumeros(vtlocs[cont].Fone1);
                        vtlocs[cont].Fone2 = publico.LimparNumeros(vtlocs[cont].Fone2);

                        // Caps passed to LimitaTamanho: 50 for names and street, 10 for number, 30
                        // for district, complement and city, 2 for UF and 50 for phones.
                        vtlocs[cont].Nome = publico.LimitaTamanho(vtlocs[cont].Nome, 50);
                        vtlocs[cont].Fantasia = publico.LimitaTamanho(vtlocs[cont].Fantasia, 50);
                        vtlocs[cont].Logradouro = publico.LimitaTamanho(vtlocs[cont].Logradouro, 50);
                        vtlocs[cont].Numero = publico.LimitaTamanho(vtlocs[cont].Numero, 10);
                        vtlocs[cont].Bairro = publico.LimitaTamanho(vtlocs[cont].Bairro, 30);
                        vtlocs[cont].Complemento = publico.LimitaTamanho(vtlocs[cont].Complemento, 30);
                        vtlocs[cont].Cidade = publico.LimitaTamanho(vtlocs[cont].Cidade, 30);
                        vtlocs[cont].UF = publico.LimitaTamanho(vtlocs[cont].UF, 2);
                        vtlocs[cont].Fone1 = publico.LimitaTamanho(vtlocs[cont].Fone1, 50);
                        vtlocs[cont].Fone2 = publico.LimitaTamanho(vtlocs[cont].Fone2, 50);

                        Gravado = vtlocs[cont].CNPJ.Trim();
                        Consultado = vtlocs[cont].Nome.Trim();

                        // Builds the server UPDATE. Text fields are trimmed and escaped inside
                        // quotes, while CEP and Cliente are numeric and go in unquoted. The WHERE
                        // on Cliente assumes the local id already equals the server id, which
                        // holds for clients that were inserted earlier and renumbered.
                        qry = "UPDATE `clientes` ";
                        qry = qry + "SET Nome =  '" + EscaparSql(vtlocs[cont].Nome.Trim()) + "', CPFCNPJ = '" + EscaparSql(vtlocs[cont].CNPJ.Trim()) + "',";
                        qry = qry + "RGIEST = '" + EscaparSql(vtlocs[cont].IE.Trim()) + "',Telefone1 = '" + EscaparSql(vtlocs[cont].Fone1.Trim()) + "', Telefone2 = '" + EscaparSql(vtlocs[cont].Fone2.Trim()) + "',";
                        qry = qry + "CEP = " + vtlocs[cont].CEP.ToString() + ", Endereco = '" + EscaparSql(vtlocs[cont].Logradouro.Trim()) + "', ";
                        qry = qry + "Numero = '" + EscaparSql(vtlocs[cont].Numero.Trim()) + "', Complemento = '" + EscaparSql(vtlocs[cont].Complemento.Trim()) + "',";
                        qry = qry + "Bairro = '" + EscaparSql(vtlocs[cont].Bairro.Trim()) + "', Cidade = '" + EscaparSql(vtlocs[cont].Cidade.Trim()) + "', UF = '" + EscaparSql(vtlocs[cont].UF.Trim()) + "', ";
                        qry = qry + "EMail = '" + EscaparSql(vtlocs[cont].EMail.Trim()) + "', ";
                        qry = qry + "Fantasia = '" + EscaparSql(vtlocs[cont].Fantasia.Trim()) + "', TipoPreco = '" + EscaparSql(vtlocs[cont].Preco.Trim()) + "' WHERE (Cliente = " + vtlocs[cont].Cliente.ToString() + ");";

                        // When the API is not ready, no server call happens, yet the local flag
                        // below is still cleared.
                        if (publico.apiready)
                        {
                            // The SQL travels base64-encoded inside the JSON "comando" field.
                            // nomebd names the target database on the server side.
                            string envio = publico.TextoTo64(qry);
                            string obj = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                            // AcessarApi is run on a pool thread and its result is read
                            // synchronously. Wait returns false if publico.espera elapses first,
                            // and the && then also requires the call's own success. For example, a
                            // call that finishes in time but returns false still yields false.
                            result = Task.Run(() =>
                            {
                                result = publico.AcessarApi(obj, contexto, 0).Result;
                            }).Wait(publico.espera) && result;
                            // Any API failure returns from the whole method. Remaining old
                            // clients, all new clients and all obras stay unsent for this run.
                            if (!result)
                            {
                                erro = "Exportar Clientes(1): Erro api...";
                                publico.gravarelog("comunic", "Exportar Cliente api..", "Exportar Cliente api");
                                return;
                            }
                            // The call can succeed at transport level yet carry a server-side
                            // message in publico.dados.erro. A non-empty message is treated as a
                            // failure too.
                            if (publico.dados.erro.Trim() != "")
                            {
                                erro = "Exportar Clientes(1): API: " + publico.dados.erro;
                                publico.gravarelog("comunic", publico.dados.erro, publico.dados.erro);
                                return;
                            }
                            GC.Collect();
                        }

                        // Only after the server update succeeded, or was skipped, is the local
                        // record marked as no longer pending, so a failed client is sent again on
                        // the next run.
                        qry = "UPDATE Clientes SET Novo = 0 WHERE (Cliente = " + vtlocs[cont].Cliente.ToString() + ");";
                        ClasseLocal.ExecutarCMD(qry);


                    }
                    catch (Exception xx)
                    {
                        erro = "EXC: " + xx.Message + " - " + Consultado + "/" + Gravado;
                        publico.gravarelog("comunic", xx.Message, xx.ToString());
                    }
                }

                // Reads the highest client id on the server so that new clients can be numbered
                // after it. This has to happen before the insert loop, which counts upward from
                // that value.
                qry = "SELECT MAX(Cliente) FROM clientes;";
                if (publico.apiready)
                {
                    string envio = publico.TextoTo64(qry);

                    string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                    result = Task.Run(() =>
                    {
                        result = publico.AcessarApi(obj, contexto, 0).Result;
                    }).Wait(publico.espera) && result;

                    if (!result)
                    {
                        erro = "Importar Prx.Cliente: Erro api...";
                        return;
                    }
                    if (publico.dados.erro.Trim() != "")
                    {
                        erro = "Importar Prx.Cliente: API: " + publico.dados.erro;
                        return;
                    }

                    // The reply's schema (xsd) and rows (xml) are base64-decoded and rebuilt into
                    // a DataTable. A null table means that rebuild failed, and the reason is in
                    // publico.erro.
                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                    if (tab == null)
                    {
                        erro = "Importar Prx.Cliente: " + publico.erro;
                        return;
                    }
                    GC.Collect();
                }
                // Turns the maximum into the first free id. For example, a maximum of 120 gives r1
                // = 121. A NULL maximum from an empty table makes the conversion throw, and the
                // catch starts numbering at 1.
                if (tab.Rows.Count > 0)
                {
                    try
                    {
                        r1 = System.Convert.ToInt32(tab.Rows[0].ItemArray[0]);
                        r1++;
                    }
                    catch (Exception)
                    {
                        r1 = 1;
                    }
                }
                tab.Dispose();

                // Clients created on the device. Their local Cliente ids are temporary until they
                // receive a server id below.
                vtlocs = ClasseLocal.ListarClientesNovos();
                if (vtlocs == null)
                {
                    erro = ClasseLocal.resultado;
                    return;
                }

                // Unlike the first loop, the normalisation steps here sit outside the per-client
                // try. An exception in them reaches the outer catch and ends the export.
                for (int cont = 0; cont < vtlocs.Count; cont++)
                {

                    vtlocs[cont].CNPJ = publico.LimparNumeros(vtlocs[cont].CNPJ);
                    vtlocs[cont].IE = publico.LimparNumeros(vtlocs[cont].IE);
                    vtlocs[cont].Fone1 = publico.LimparNumeros(vtlocs[cont].Fone1);
                    vtlocs[cont].Fone2 = publico.LimparNumeros(vtlocs[cont].Fone2);

                    vtlocs[cont].Nome = publico.LimitaTamanho(vtlocs[cont].Nome, 50);
                    vtlocs[cont].Fantasia = publico.LimitaTamanho(vtlocs[cont].Fantasia, 50);
                    vtlocs[cont].Logradouro = publico.LimitaTamanho(vtlocs[cont].Logradouro, 50);
                    vtlocs[cont].Numero = publico.LimitaTamanho(vtlocs[cont].Numero, 10);
                    vtlocs[cont].Bairro = publico.LimitaTamanho(vtlocs[cont].Bairro, 30);
                    vtlocs[cont].Complemento = publico.LimitaTamanho(vtlocs[cont].Complemento, 30);
                    vtlocs[cont].Cidade = publico.LimitaTamanho(vtlocs[cont].Cidade, 30);
                    vtlocs[cont].UF = publico.LimitaTamanho(vtlocs[cont].UF, 2);
                    vtlocs[cont].Fone1 = publico.LimitaTamanho(vtlocs[cont].Fone1, 50);
                    vtlocs[cont].Fone2 = publico.LimitaTamanho(vtlocs[cont].Fone2, 50);

                    Gravado = vtlocs[cont].CNPJ.Trim();
                    Consultado = vtlocs[cont].Nome.Trim();
                    // A client is inserted unless the lookup below finds its document already on
                    // the server.
                    incluir = true;

                    try
                    {
                        // Only documents longer than 9 characters are looked up. An 11-digit CPF
                        // or a 14-digit CNPJ is checked, while an empty or short value goes
                        // straight to insertion.
                        if ((Gravado.Trim() != "") && (Gravado.Trim().Length > 9))
                        {
                            // procura se cliente ja foi lancado no server
                            qry = "SELECT * FROM clientes WHERE (CPFCNPJ = '" + EscaparSql(Gravado.Trim()) + "');";
                            if (publico.apiready)
                            {
                                string envio = publico.TextoTo64(qry);

                                string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                                result = Task.Run(() =>
                                {
                                    result = publico.AcessarApi(obj, contexto, 0).Result;
                                }).Wait(publico.espera) && result;

                                if (!result)
                                {
                                    erro = "Cliente Existe: Erro api...";
                                    publico.gravarelog("comunic", "Cliente existe api", "");
                                    return;
                                }
                                if (publico.dados.erro.Trim() != "")
                                {
                                    erro = "Cliente Existe: API: " + publico.dados.erro;
                                    publico.gravarelog("comunic", "Cliente existe api " + publico.dados.erro, "");
                                    return;
                                }

                                dtc = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                                if (dtc == null)
                                {
                                    erro = "Cliente Existe: " + publico.erro;
                                    publico.gravarelog("comunic", "Cliente existe  " + publico.erro, "");
                                    return;
                                }
                                GC.Collect();
                            }

                            // A server row with the same document exists, so the local client is
                            // merged into it instead of being inserted again.
                            if (dtc.Rows.Count > 0)
                            {
                                // Checks whether the device already holds a copy under the
                                // server's id.
                                objeto = ClasseLocal.LocalizarUmCliente(long.Parse(dtc.Rows[0]["Cliente"].ToString()));
                                if (objeto == null)
                                {
                                    // No local copy exists yet, so the temporary record is cloned
                                    // under the server id with Novo false. Later sales and syncs
                                    // then find it under that id.
                                    objeto = ClasseLocal.LocalizarUmCliente(vtlocs[cont].Cliente);
                                    objeto.Cliente = long.Parse(dtc.Rows[0]["Cliente"].ToString());
                                    objeto.Novo = false;
                                    ClasseLocal.IncluirCliente(objeto);
                                }

                                // Moves local sales from the temporary id to the server id.
                                // Without this they would point at a client that is deleted next.
                                qry = "UPDATE Vendas SET Cliente = " + dtc.Rows[0]["Cliente"].ToString() + " WHERE (Cliente = " + vtlocs[cont].Cliente.ToString() + ");";
                                if (!ClasseLocal.ExecutarCMD(qry))
                                {
                                    erro = ClasseLocal.resultado;
                                }

                                // Removes the temporary local record. A failure here only sets
                                // erro and processing continues.
                                qry = "DELETE FROM Clientes WHERE (Cliente = " + vtlocs[cont].Cliente.ToString() + ");";
                                if (!ClasseLocal.ExecutarCMD(qry))
                                {
                                    erro = ClasseLocal.resultado;
                                }
                                incluir = false;
                            }

                            dtc.Dispose();
                        }

                    }
                    catch (Exception xx)
                    {
                        // The exception skips this client entirely. Its local record stays under
                        // the temporary id and is retried on the next run.
                        erro = "EXC: " + xx.Message + " - " + Consultado + "/" + Gravado;
                        publico.gravarelog("comunic", xx.Message, xx.ToString());
                        continue;
                    }

                    if (incluir)
                    {
                        // Inserts the new client with id r1 and fixed defaults: Tipo 'J', zero
                        // DDD, Limite, Suspenso, SemImp, CodCidade, CodUF, Tabela, Forn and
                        // TaxaEntrega, and an empty Telefone3 and Notas. Rota is the caller's
                        // rota, DataCadastro is the server's CURDATE(), and Obs is 'CADASTRADO
                        // ANDROID'.
                        qry = "INSERT INTO `clientes` (`Cliente`,`Nome`,`Tipo`,`CPFCNPJ`,`RGIEST`,`DDD`,`Telefone1`,`Telefone2`,`Telefone3`,`CEP`,`Endereco`,`Numero`,`Complemento`,`Bairro`,`Cidade`,`UF`,`Limite`,`Suspenso`,`Notas`,`EMail`,`SemImp`,`CodCidade`,`CodUF`,`Tabela`,`Rota`,`Fantasia`,`TipoPreco`,`DataCadastro`, `Obs`, `Forn`, `TaxaEntrega`) VALUES (";
                        qry = qry + r1.ToString() + ", '" + EscaparSql(vtlocs[cont].Nome.Trim()) + "','J','" + EscaparSql(vtlocs[cont].CNPJ.Trim()) + "',";
                        qry = qry + "'" + EscaparSql(vtlocs[cont].IE.Trim()) + "',0,'" + EscaparSql(vtlocs[cont].Fone1.Trim()) + "', '" + EscaparSql(vtlocs[cont].Fone2.Trim()) + "',";
                        qry = qry + "'', " + vtlocs[cont].CEP.ToString() + ", '" + EscaparSql(vtlocs[cont].Logradouro.Trim()) + "', ";
                        qry = qry + "'" + EscaparSql(vtlocs[cont].Numero.Trim()) + "','" + EscaparSql(vtlocs[cont].Complemento.Trim()) + "',";
                        qry = qry + "'" + EscaparSql(vtlocs[cont].Bairro.Trim()) + "','" + EscaparSql(vtlocs[cont].Cidade.Trim()) + "','" + EscaparSql(vtlocs[cont].UF.Trim()) + "',0,0,'',";
                        qry = qry + "'" + EscaparSql(vtlocs[cont].EMail.Trim()) + "',0,0,0,0," + rota.ToString() + ",";
                        qry = qry + "'" + EscaparSql(vtlocs[cont].Fantasia.Trim()) + "','" + EscaparSql(vtlocs[cont].Preco.Trim()) + "',CURDATE(), 'CADASTRADO ANDROID', 0, 0);";

                        try
                        {
                            if (publico.apiready)
                            {
                                string envio = publico.TextoTo64(qry);
                                string obj = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                                result = Task.Run(() =>
                                {
                                    result = publico.AcessarApi(obj, contexto, 0).Result;
                                }).Wait(publico.espera) && result;

                                if (!result)
                                {
                                    erro = "Exportar Clientes(2): Erro api...";
                                    publico.gravarelog("comunic", "Exportar Clientes 2 api", "");
                                    return;
                                }
                                if (publico.dados.erro.Trim() != "")
                                {
                                    erro = "Exportar Clientes(2): API: " + publico.dados.erro;
                                    publico.gravarelog("comunic", "Exportar Clientes 2 api" + publico.dados.erro, "");
                                    return;
                                }
                                GC.Collect();
                            }
                        }
                        catch (Exception)
                        {
                            // An exception only records this name in falhas and skips the client.
                            // r1 is not advanced, so the next client reuses the same id. Because
                            // falhas is assigned rather than appended, it holds only the latest
                            // failure.
                            falhas = "Erro " + vtlocs[cont].Nome.Trim() + "\n";
                            continue;
                        }

                        // With sovend set, the new client is also linked to the current seller.
                        // INSERT IGNORE makes MySQL skip an already existing pair instead of
                        // failing.
                        if (sovend)
                        {
                            try
                            {
                                // API failures in this step still return from the method, but
                                // exceptions thrown here are swallowed so the client's local
                                // renumbering still happens.
                                qry = "INSERT IGNORE INTO clientesporvendedor (Cliente, Vendedor) VALUES (" + r1.ToString() + ", " + publico.vendedor.ToString() + ");";
                                if (publico.apiready)
                                {
                                    string envio = publico.TextoTo64(qry);
                                    string obj = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                                    result = Task.Run(() =>
                                    {
                                        result = publico.AcessarApi(obj, contexto, 0).Result;
                                    }).Wait(publico.espera) && result;

                                    if (!result)
                                    {
                                        erro = "Exportar Clientes(3): Erro api...";
                                        return;
                                    }
                                    if (publico.dados.erro.Trim() != "")
                                    {
                                        erro = "Exportar Clientes(3): API: " + publico.dados.erro;
                                        return;
                                    }
                                    GC.Collect();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Re-saves the local client under the new server id with Novo false. The
                        // temporary record is deleted further down, after its dependants have been
                        // moved.
                        objeto = ClasseLocal.LocalizarUmCliente(vtlocs[cont].Cliente);
                        objeto.Cliente = r1;
                        objeto.Novo = false;
                        ClasseLocal.IncluirCliente(objeto);

                        //EXECUTAR COMANDO DE UPDATE EM TBL VENDAS

                        qry = "UPDATE Vendas SET Cliente = " + r1.ToString() + " WHERE (Cliente = " + vtlocs[cont].Cliente.ToString() + ");";
                        // A failure here returns immediately. The client already exists on the
                        // server under r1, while its temporary local record is left in place.
                        if (!ClasseLocal.ExecutarCMD(qry))
                        {
                            erro = "U Vendas: " + ClasseLocal.resultado;
                            return;
                        }

                        // Moves local obras to the new client id. The obras phase below reads
                        // these rows afterwards, so new obras are inserted on the server with the
                        // server-side client id.
                        qry = "UPDATE Obras SET Cliente = " + r1.ToString() + " WHERE (Cliente = " + vtlocs[cont].Cliente.ToString() + ");";
                        if (!ClasseLocal.ExecutarCMD(qry))
                        {
                            erro = "U Obras: " + ClasseLocal.resultado;
                            return;
                        }

                        // Deleting the temporary record comes last, once sales and obras no longer
                        // reference it. A failure only records the message.
                        qry = "DELETE FROM Clientes WHERE (Cliente = " + vtlocs[cont].Cliente.ToString() + ");";
                        if (!ClasseLocal.ExecutarCMD(qry))
                        {
                            erro = "X Clientes: " + ClasseLocal.resultado;
                        }

                        // Advances to the next free id. With r1 starting at 121, two inserted
                        // clients receive 121 and 122, and r1 ends at 123.
                        r1++;

                    }
                }

                // Counts every client the list returned, including merged or skipped ones, not
                // only those inserted.
                erro = vtlocs.Count.ToString() + " clientes exportados.";
                GC.Collect();
                try
                {
                    // Obras already on the server whose local edits are pushed as UPDATEs to
                    // clientescc. The obra's id is used as the server Id.
                    vtobrasV = ClasseLocal.ListarObrasVelhas();
                    if (vtobrasV != null)
                    {
                        if (vtobrasV.Count > 0)
                        {
                            for (int cont = 0; cont < vtobrasV.Count; cont++)
                            {
                                // Nulls become empty strings so the Trim calls that build the
                                // address text do not throw.
                                if (vtobrasV[cont].endereco == null) { vtobrasV[cont].endereco = ""; }
                                if (vtobrasV[cont].numero == null) { vtobrasV[cont].numero = ""; }
                                if (vtobrasV[cont].complemento == null) { vtobrasV[cont].complemento = ""; }
                                if (vtobrasV[cont].bairro == null) { vtobrasV[cont].bairro = ""; }
                                if (vtobrasV[cont].cidade == null) { vtobrasV[cont].cidade = ""; }
                                if (vtobrasV[cont].uf == null) { vtobrasV[cont].uf = ""; }
                                if (vtobrasV[cont].contrato == null) { vtobrasV[cont].contrato = ""; }
                                if (vtobrasV[cont].pedido == null) { vtobrasV[cont].pedido = ""; }


                                // Packs the address, contract and order fields into one XML-style
                                // string stored in the Obs column. For example, endereco "Rua A"
                                // and uf "SP", with the rest empty, gives <local><endereco>Rua
                                // A</endereco><numero></numero>…<uf>SP</uf>…</local>.
                                string endereco = "<local><endereco>" + vtobrasV[cont].endereco.Trim() + "</endereco>";
                                endereco = endereco + "<numero>" + vtobrasV[cont].numero.Trim() + "</numero>";
                                endereco = endereco + "<complemento>" + vtobrasV[cont].complemento.Trim() + "</complemento>";
                                endereco = endereco + "<bairro>" + vtobrasV[cont].bairro.Trim() + "</bairro>";
                                endereco = endereco + "<cidade>" + vtobrasV[cont].cidade.Trim() + "</cidade>";
                                endereco = endereco + "<uf>" + vtobrasV[cont].uf.Trim() + "</uf>";
                                endereco = endereco + "<contrato>" + vtobrasV[cont].contrato.Trim() + "</contrato>";
                                endereco = endereco + "<pedido>" + vtobrasV[cont].pedido.Trim() + "</pedido></local>";

                                // Descricao and the packed Obs are escaped for the SQL literal.
                                // The row is matched by the obra's id.
                                qry = "UPDATE clientescc SET Descricao = '" + EscaparSql(vtobrasV[cont].descricao.Trim()) + "', Obs = '" + EscaparSql(endereco.Trim()) + "' WHERE (Id = " + vtobrasV[cont].id.ToString() + ");";

                                // Exceptions for a single obra are swallowed and the loop moves
                                // on, but API failures still return from the method.
                                try
                                {
                                    if (publico.apiready)
                                    {
                                        string envio = publico.TextoTo64(qry);
                                        string obj = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                                        result = Task.Run(() =>
                                        {
                                            result = publico.AcessarApi(obj, contexto, 0).Result;
                                        }).Wait(publico.espera) && result;

                                        if (!result)
                                        {
                                            erro = "Exportar Obras(1): Erro api...";
                                            return;
                                        }
                                        if (publico.dados.erro.Trim() != "")
                                        {
                                            erro = "Exportar Obras(1): API: " + publico.dados.erro;
                                            return;
                                        }
                                        GC.Collect();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    // Obras created on the device, still under temporary local ids.
                    vtobrasV = ClasseLocal.ListarObrasNovas();
                    if (vtobrasV != null)
                    {
                        if (vtobrasV.Count > 0)
                        {
                            // Highest clientescc Id on the server. Only the first row of the
                            // descending order is read.
                            qry = "SELECT Id FROM clientescc ORDER BY Id DESC LIMIT 0,1;";
                            if (publico.apiready)
                            {
                                string envio = publico.TextoTo64(qry);

                                string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                                result = Task.Run(() =>
                                {
                                    result = publico.AcessarApi(obj, contexto, 0).Result;
                                }).Wait(publico.espera) && result;

                                if (!result)
                                {
                                    erro = "Cliente Existe: Erro api...";
                                    return;
                                }
                                if (publico.dados.erro.Trim() != "")
                                {
                                    erro = "Cliente Existe: API: " + publico.dados.erro;
                                    return;
                                }

                                tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                                if (tab == null)
                                {
                                    erro = "Cliente Existe: " + publico.erro;
                                    return;
                                }
                                GC.Collect();
                            }
                            // Next free Id: a top Id of 57 gives r1 = 58, and an unparsable value
                            // starts at 1. If no row comes back, r1 keeps whatever value the
                            // client phase left in it.
                            if (tab.Rows.Count > 0)
                            {
                                try
                                {
                                    r1 = long.Parse(tab.Rows[0]["Id"].ToString());
                                    r1++;
                                }
                                catch (Exception)
                                {
                                    r1 = 1;
                                }
                            }
                            tab.Dispose();

                            for (int cont = 0; cont < vtobrasV.Count; cont++)
                            {
                                if (vtobrasV[cont].endereco == null) { vtobrasV[cont].endereco = ""; }
                                if (vtobrasV[cont].numero == null) { vtobrasV[cont].numero = ""; }
                                if (vtobrasV[cont].complemento == null) { vtobrasV[cont].complemento = ""; }
                                if (vtobrasV[cont].bairro == null) { vtobrasV[cont].bairro = ""; }
                                if (vtobrasV[cont].cidade == null) { vtobrasV[cont].cidade = ""; }
                                if (vtobrasV[cont].uf == null) { vtobrasV[cont].uf = ""; }
                                if (vtobrasV[cont].contrato == null) { vtobrasV[cont].contrato = ""; }
                                if (vtobrasV[cont].pedido == null) { vtobrasV[cont].pedido = ""; }

                                string endereco = "<local><endereco>" + vtobrasV[cont].endereco.Trim() + "</endereco>";
                                endereco = endereco + "<numero>" + vtobrasV[cont].numero.Trim() + "</numero>";
                                endereco = endereco + "<complemento>" + vtobrasV[cont].complemento.Trim() + "</complemento>";
                                endereco = endereco + "<bairro>" + vtobrasV[cont].bairro.Trim() + "</bairro>";
                                endereco = endereco + "<cidade>" + vtobrasV[cont].cidade.Trim() + "</cidade>";
                                endereco = endereco + "<uf>" + vtobrasV[cont].uf.Trim() + "</uf>";
                                endereco = endereco + "<contrato>" + vtobrasV[cont].contrato.Trim() + "</contrato>";
                                endereco = endereco + "<pedido>" + vtobrasV[cont].pedido.Trim() + "</pedido></local>";

                                // Inserts the obra with Id r1 and the obra's client id. Its
                                // validity runs from today until 365 days later, both formatted as
                                // yyyy-MM-dd, and it is inserted as active with Laves 0.
                                qry = "INSERT INTO clientescc (Id, Cliente, Descricao, DataInicio, DataFim, Obs, Ativo, Laves) VALUE (" + r1.ToString() + ", " + vtobrasV[cont].cliente.ToString() + ", '" + EscaparSql(vtobrasV[cont].descricao.Trim()) + "', '" + DateTime.Now.ToString("yyyy-MM-dd") + "', '" + DateTime.Now.AddDays(365).ToString("yyyy-MM-dd") + "', '" + EscaparSql(endereco.Trim()) + "', True, 0);";

                                try
                                {
                                    if (publico.apiready)
                                    {
                                        string envio = publico.TextoTo64(qry);
                                        string obj = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                                        result = Task.Run(() =>
                                        {
                                            result = publico.AcessarApi(obj, contexto, 0).Result;
                                        }).Wait(publico.espera) && result;

                                        if (!result)
                                        {
                                            erro = "Exportar Obras(2): Erro api...";
                                            return;
                                        }
                                        if (publico.dados.erro.Trim() != "")
                                        {
                                            erro = "Exportar Obras(2): API: " + publico.dados.erro;
                                            return;
                                        }
                                        GC.Collect();
                                    }
                                }
                                catch (Exception)
                                {
                                    // An exception skips this obra without advancing r1 or
                                    // touching the local rows, so it is retried on the next run.
                                    continue;
                                }

                                // Local sales are moved to the new obra id first. Only if that
                                // succeeds is the obra itself renumbered locally.
                                qry = "UPDATE Vendas SET Obra = " + r1.ToString() + " WHERE (Obra = " + vtobrasV[cont].id.ToString() + ");";
                                if (!ClasseLocal.ExecutarCMD(qry))
                                {
                                    erro = "UO Vendas: " + ClasseLocal.resultado;
                                }
                                else
                                {
                                    // Re-saves the obra under the server Id with nova false. The
                                    // old row is then deleted.
                                    obra = ClasseLocal.LocalizarUmaObra(vtobrasV[cont].id);
                                    if (obra != null)
                                    {
                                        obra.id = r1;
                                        obra.nova = false;
                                        ClasseLocal.IncluirObra(obra);
                                    }

                                    qry = "DELETE FROM Obras WHERE (id = " + vtobrasV[cont].id.ToString() + ");";
                                    if (!ClasseLocal.ExecutarCMD(qry))
                                    {
                                        erro = "X Obras: " + ClasseLocal.resultado;
                                    }

                                    qry = "DELETE FROM Obras WHERE (id = " + vtobrasV[cont].id.ToString() + ");";
                                    if (!ClasseLocal.ExecutarCMD(qry))
                                    {
                                        erro = "X Obras: " + ClasseLocal.resultado;
                                    }
                                }
                                // r1 advances even when the local renumbering failed, because the
                                // server Id has already been used by the insert.
                                r1++;
                            }
                            // Replaces the client count message, so after a run with new obras the
                            // caller sees only this count.
                            erro = vtobrasV.Count.ToString() + " obras exportadas.\n";
                        }
                    }
                }
                catch (Exception xe)
                {
                    // The obras phase has its own catch, so a failure here keeps the client
                    // results and also reports the last insert failure kept in falhas.
                    erro = "Exportar Obras: " + xe.ToString() + "\n" + falhas;
                }
                GC.Collect();

            }
            catch (Exception xx)
            {
                erro = "Exportar Clientes: " + xx.ToString() + " - " + Consultado + "/" + Gravado;
            }
        }
        /// <summary>
        /// Sends each unsent local sale as a server quote (orcamentos) plus its items, in one
        /// TRANSACAO call. Quote numbers come from a block reserved for the current seller, and a
        /// local UID detects quotes that already arrived. Each sale sent, or found already present,
        /// is flagged locally with Troca = True.
        /// </summary>
        public static async Task ExportarVendas(Context contexto)
        {
            int cont, cont2;
            long r1 = 0, r2 = 0, r3 = 0;
            List<Vendas> vtvendas;
            List<VendasItens> vtitens;
            string uid = "";
            string nota = "";
            // Stage marker copied into the error message by the outer catch, so a failure shows
            // which step was running.
            string etapa = "0";
            string cmd = "";
            Clientes objeto;

            Resources.DataHelper.MeuDB ClasseLocal = new Resources.DataHelper.MeuDB();
            DataTable tab = null;

            try
            {
                etapa = "1";
                // Each seller owns a block of 100000000 numbers. For seller 3, the range runs from
                // 300000000 to 399999999.
                r2 = publico.vendedor * 100000000L;
                r3 = publico.vendedor * 100000000L + 99999999L;
                // Reads the highest quote number in this seller's block. Only the first row of the
                // descending order is used.
                qry = "SELECT Orcamento FROM orcamentos WHERE (Orcamento BETWEEN " + r2.ToString() + " AND " + r3.ToString() + ") ORDER BY Orcamento DESC LIMIT 0,2;";

                if (publico.apiready)
                {
                    string envio = publico.TextoTo64(qry);

                    string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                    result = Task.Run(() =>
                    {
                        result = publico.AcessarApi(obj, contexto, 0).Result;
                    }).Wait(publico.espera) && result;

                    if (!result)
                    {
                        erro = "Proximo Orçamento: Erro api...";
                        return;
                    }
                    if (publico.dados.erro.Trim() != "")
                    {
                        erro = "Proximo Orçamento: API: " + publico.dados.erro;
                        return;
                    }

                    tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                    if (tab == null)
                    {
                        erro = "Proximo Orçamento: " + publico.erro;
                        return;
                    }
                    GC.Collect();
                }

                etapa = "2";
                // Next quote number: a top of 300000041 gives 300000042. An empty or unparsable
                // result starts the block at r2 + 1, for example 300000001.
                if (tab.Rows.Count > 0)
                {
                    try
                    {
                        r1 = System.Convert.ToInt64(tab.Rows[0].ItemArray[0]);
                        r1++;
                    }
                    catch (Exception)
                    {
                        r1 = r2 + 1;
                    }
                }
                else
                {
                    r1 = r2 + 1;
                }

                tab.Dispose();

                etapa = "3";
                vtvendas = ClasseLocal.ListarVendasNovas();
                if (vtvendas == null)
                {
                    erro = ClasseLocal.resultado;
                    return;
                }

                etapa = "4";
                // Sales whose local client is missing or still flagged Novo are passed over
                // silently. They stay unsent for a later run, after the client export has given
                // them server ids.
                for (cont = 0; cont <= vtvendas.Count - 1; cont++)
                {
                    etapa = "5";
                    objeto = ClasseLocal.LocalizarUmCliente(vtvendas[cont].Cliente);
                    if (objeto != null)
                    {
                        if (!objeto.Novo)
                        {
                            // Dates at or before the parsed 01/01/2010 are replaced by the current
                            // time before sending. The same string reads identically whether the
                            // culture puts day or month first.
                            if (vtvendas[cont].Data <= DateTime.Parse("01/01/2010"))
                            {
                                vtvendas[cont].Data = DateTime.Now;
                            }
                            // A sale without a UID gets a new GUID, which is stored on both the
                            // sale and its items locally so the same value is reused on later
                            // runs.
                            if (vtvendas[cont].uid == null || vtvendas[cont].uid == "")
                            {
                                vtvendas[cont].uid = Guid.NewGuid().ToString().Trim();
                                qry = "UPDATE Vendas SET uid = '" + vtvendas[cont].uid.Trim() + "' WHERE (IdVenda = " + vtvendas[cont].IdVenda.ToString() + ");";
                                ClasseLocal.ExecutarCMD(qry);
                                qry = "UPDATE VendasItens SET uid = '" + vtvendas[cont].uid.Trim() + "' WHERE (IdVenda = " + vtvendas[cont].IdVenda.ToString() + ");";
                                ClasseLocal.ExecutarCMD(qry);
                            }
                            uid = EscaparSql(vtvendas[cont].uid.Trim());

                            etapa = "5a";
                            // Looks for a quote that already carries this UID. This prevents a
                            // second insert when an earlier run reached the server but not the
                            // local update.
                            qry = "SELECT * FROM orcamentos WHERE UID = '" + uid.Trim() + "';";
                            if (publico.apiready)
                            {
                                string envio = publico.TextoTo64(qry);

                                string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                                result = Task.Run(() =>
                                {
                                    result = publico.AcessarApi(obj, contexto, 0).Result;
                                }).Wait(publico.espera) && result;

                                if (!result)
                                {
                                    erro = "Orçamento Existe: Erro api...";
                                    return;
                                }
                                if (publico.dados.erro.Trim() != "")
                                {
                                    erro = "Orçamento Existe: API: " + publico.dados.erro;
                                    return;
                                }

                                tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                                if (tab == null)
                                {
                                    erro = "Orçamento Existe: " + publico.erro;
                                    return;
                                }
                                GC.Collect();
                            }
                            // The quote already exists, so the sale is only marked as sent locally
                            // and r1 is not consumed.
                            if (tab.Rows.Count > 0)
                            {
                                qry = "UPDATE Vendas SET Troca = True WHERE (IdVenda = " + vtvendas[cont].IdVenda.ToString() + ");";
                                ClasseLocal.ExecutarCMD(qry);
                                tab.Dispose();
                            }
                            else
                            {
                                tab.Dispose();
                                // A missing or blank invoice text falls back to r1 padded to ten
                                // digits; for example, 300000042 becomes 0300000042.
                                if (vtvendas[cont].nota == null)
                                {
                                    nota = r1.ToString("0000000000");
                                }
                                else if (vtvendas[cont].nota.Trim() == "")
                                {
                                    nota = r1.ToString("0000000000");
                                }
                                else
                                {
                                    nota = vtvendas[cont].nota.Trim();
                                }

                                etapa = "6";

                                // The quote row maps VlrDesconto to Desconto and VlrFrete to
                                // Acrescimo. It also sets Realizado 'S', an empty Avulso, Pedido 0
                                // and Auxiliar 0.
                                qry = "INSERT INTO `orcamentos` (`Orcamento`,`Cliente`,`Data`,`Nota`,`ValorTotal`,`Desconto`,`Acrescimo`,`Observacoes`,`Filial`,`Realizado`,`VlrMercadoria`,`Vendedor`, `Avulso`, `Pedido`, `UID`, Auxiliar) VALUES (";
                                qry = qry + r1.ToString() + ", " + vtvendas[cont].Cliente.ToString() + ", '" + string.Format("{0:yyyy-MM-dd}", vtvendas[cont].Data) + "',";
                                // Nota holds 'AND' plus the offset within the seller's block as
                                // seven digits. For r1 300000042 and r2 300000000 it is
                                // AND0000042.
                                qry = qry + "'AND" + string.Format("{0:0000000}", (r1 - r2)) + "', ";
                                // Amounts are formatted with pt-BR N2, then the thousands dots are
                                // removed and the decimal comma becomes a dot. For example, 1234.5
                                // gives "1.234,50", then "1234,50", then "1234.50", a form the SQL
                                // accepts as a number.
                                string valor = string.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", vtvendas[cont].VlrTotal);
                                valor = valor.Replace(".", "");
                                valor = valor.Replace(",", ".");
                                qry = qry + valor + ", ";
                                valor = string.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", vtvendas[cont].VlrDesconto);
                                valor = valor.Replace(".", "");
                                valor = valor.Replace(",", ".");
                                qry = qry + valor + ", ";
                                valor = string.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", vtvendas[cont].VlrFrete);
                                valor = valor.Replace(".", "");
                                valor = valor.Replace(",", ".");
                                qry = qry + valor + ", ";
                                // Observacoes combines payment method, notes and invoice text,
                                // each escaped and separated by semicolons. Filial comes from
                                // publico.filial.
                                qry = qry + "'Pagto: " + EscaparSql(vtvendas[cont].FormaPagto.Trim()) + "; " + EscaparSql(vtvendas[cont].Obs.Trim()) + "; " + EscaparSql(nota) + "'," + publico.filial.ToString() + ",'S',";
                                valor = string.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", vtvendas[cont].VlrMerc);
                                valor = valor.Replace(".", "");
                                valor = valor.Replace(",", ".");
                                qry = qry + valor + ", ";
                                qry = qry + publico.vendedor.ToString() + ", '', 0, '" + uid.Trim() + "', 0);";

                                // Statements are joined with the "_#_" separator. Quote and items
                                // are sent together as a single TRANSACAO call.
                                cmd = qry + "_#_";

                                vtitens = ClasseLocal.ListarItens(vtvendas[cont].IdVenda);
                                if (vtitens != null)
                                {
                                    for (cont2 = 0; cont2 <= vtitens.Count - 1; cont2++)
                                    {
                                        etapa = "7-" + cont2.ToString();
                                        // Item numbers start at 1 in list order. Quantities also
                                        // go through N2, so they keep two decimals. Unidade is
                                        // 'UN', Situacao 'A' and Responsavel 'Android'.
                                        qry = "INSERT INTO `orcamentositens` (`Orcamento`,`ItemNo`,`Produto`,`Qtde`,`VlrUnitario`,`VlrTotal`,`Vendedor`,`Descricao`,`Grade`, `Unidade`, `VlrOriginal`, `Situacao`, `DataSit`, `Responsavel`) VALUES (";
                                        qry = qry + r1.ToString() + ", " + (cont2 + 1).ToString() + ", " + vtitens[cont2].Produto.ToString() + ", ";
                                        valor = string.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", vtitens[cont2].Qtde);
                                        valor = valor.Replace(".", "");
                                        valor = valor.Replace(",", ".");
                                        qry = qry + valor + ", ";
                                        valor = string.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", vtitens[cont2].Unitario);
                                        valor = valor.Replace(".", "");
                                        valor = valor.Replace(",", ".");
                                        qry = qry + valor + ", ";
                                        valor = string.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:N2}", vtitens[cont2].Total);
                                        valor = valor.Replace(".", "");
                                        valor = valor.Replace(",", ".");
                                        qry = qry + valor + ", ";
                                        // VlrOriginal reuses valor, which at this point holds the
                                        // formatted item total.
                                        qry = qry + publico.vendedor.ToString() + ", '" + EscaparSql(vtitens[cont2].Compl.ToString()) + "', '" + EscaparSql(vtitens[cont2].Grade.ToString()) + "', 'UN'," + valor + ", 'A', '" + DateTime.Now.ToString("yyyy-MM-dd") + "', 'Android');";

                                        cmd = cmd + qry + "_#_";
                                    }
                                }

                                // A failed or server-rejected transaction returns at once. Later
                                // sales stay pending, and this sale is not flagged.
                                if (publico.apiready)
                                {
                                    string envio = publico.TextoTo64(cmd);

                                    string obj = "{ \"tipo\" : \"TRANSACAO\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                                    result = Task.Run(() =>
                                    {
                                        result = publico.AcessarApi(obj, contexto, 0).Result;
                                    }).Wait(publico.espera) && result;

                                    if (!result)
                                    {
                                        erro = "Gravar Orçamento " + r1.ToString() + ": Erro api...";
                                        return;
                                    }
                                    if (publico.dados.erro.Trim() != "")
                                    {
                                        erro = "Gravar Orçamento " + r1.ToString() + ": API: " + publico.dados.erro;
                                        return;
                                    }
                                    GC.Collect();
                                }

                                etapa = "8";
                                // Flags the sale as sent only after the server accepted it. If
                                // this local write fails, the method returns and r1 is not
                                // advanced.
                                qry = "UPDATE Vendas SET Troca = True WHERE (IdVenda = " + vtvendas[cont].IdVenda.ToString() + ");";
                                if (!ClasseLocal.ExecutarCMD(qry))
                                {
                                    erro = ClasseLocal.resultado;
                                    return;
                                }
                                // The next quote number is only consumed after a successful send.
                                r1++;
                            }
                        }
                    }
                }

                // Counts every sale listed, including those skipped or already on the server.
                erro = vtvendas.Count.ToString() + " vendas exportadas.";
                GC.Collect();
            }
            catch (Exception xx)
            {
                erro = "Exportar Vendas: (" + etapa.Trim() + ") " + xx.ToString();
            }
        }
        /// <summary>
        /// Sends each unsent local sale as a server order (vendas), in a single TRANSACAO call per
        /// sale. The call also covers its items, an optional obra link, and, unless naofinanc is
        /// set, stock movements, load or stock deductions, receivables and cash movements. The
        /// method first reads or creates the 'VENDAS ANDROID' cash account, finds the seller's
        /// unsettled load, and reads the next free numbers for orders, receivables and stock
        /// movements. Those numbers then advance as statements are added.
        /// </summary>
        public static async Task ExportarPedidos(Context contexto, bool naofinanc)
        {
            int cont = 0, rr1 = 0, rr2 = 0;
            long r1 = 0, r2 = 0, r3 = 0;
            long faixaini = 0, faixafim = 0;
            List<Vendas> vtvendas;
            List<VendasItens> vtitens;
            Carteiras CCe;
            // Id of the 'VENDAS ANDROID' account. It is written into every cash movement as
            // Alocacao.
            long caixa = 0;
            List<Pagamentos> vtpagtos;
            string uid = "";
            string nota = "";
            // Accumulates one sale's statements separated by "_#_". It is reset for each sale and
            // sent as one transaction.
            string cmdexc = "";
            System.Xml.XmlDocument xpedpar = new System.Xml.XmlDocument();
            System.Xml.XmlDocument xdocpar = new System.Xml.XmlDocument();
            DateTime xvenc;
            double xvalr = 0;
            string tmacred = "";
            string tmadeb = "";
            // Value written into the order's NoParcelas column: 999 when naofinanc is set,
            // otherwise 1.
            int xcaixa = 1;
            Clientes objeto;
            string uidcarga = "";
            // Lines for sales that were not sent. They are appended to the final status text.
            string naotransm = "";
            // Id of the seller's open load, or 0 when there is none. It decides whether sold goods
            // are deducted from the load or from stock.
            long carga = 0;
            DataTable tab = null;
            Produtos Pd;

            Resources.DataHelper.MeuDB ClasseLocal = new Resources.DataHelper.MeuDB();

            try
            {
                #region ORÇAMENTOS
                try
                {
                    // Read once up front. Later API failures return early, so the remaining sales
                    // in this list stay pending.
                    vtvendas = ClasseLocal.ListarVendasNovas();
                    if (vtvendas == null)
                    {
                        erro = ClasseLocal.resultado;
                        return;
                    }
                }
                catch (Exception xt)
                {
                    erro = "Exportar vendas (1): " + xt.Message;
                    return;
                }
                #endregion
                #region CONTA_VENDAS
                try
                {
                    // QUERY PARA VERIFICAR SE A CONTA VENDAS ANDROID ESTÁ CRIADA
                    qry = "SELECT * FROM contas WHERE (Descricao = 'VENDAS ANDROID');";
                    // Looks up the cash account by its description. Its Conta value is needed
                    // before any cash movement can be built.
                    if (publico.apiready)
                    {
                        string envio = publico.TextoTo64(qry);
                        string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                        result = Task.Run(() =>
                        {
                            result = publico.AcessarApi(obj, contexto, 0).Result;
                        }).Wait(publico.espera) && result;

                        if (!result)
                        {
                            erro = "Ler Conta: Erro api...";
                            return;
                        }
                        if (publico.dados.erro.Trim() != "")
                        {
                            erro = "Ler Conta: API: " + publico.dados.erro;
                            return;
                        }

                        tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                        if (tab == null)
                        {
                            erro = "Ler Conta: " + publico.erro;
                            return;
                        }
                        GC.Collect();
                    }
                    // Creates the account if missing and reads it back, so that its id comes from
                    // the server.
                    if (tab.Rows.Count < 1)
                    {
                        tab.Dispose();
                        //CASO NÃO, INCLUI A CONTA
                        qry = "INSERT INTO contas (Conta, Descricao, Detalhes) VALUES (0, 'VENDAS ANDROID','');";
                        if (publico.apiready)
                        {
                            string envio = publico.TextoTo64(qry);

                            string obj = "{ \"tipo\" : \"EXECUTAR\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                            result = Task.Run(() =>
                            {
                                result = publico.AcessarApi(obj, contexto, 0).Result;
                            }).Wait(publico.espera) && result;

                            if (!result)
                            {
                                erro = "Incluir Conta: Erro api...";
                                return;
                            }
                            if (publico.dados.erro.Trim() != "")
                            {
                                erro = "Incluir Conta: API: " + publico.dados.erro;
                                return;
                            }
                            GC.Collect();
                        }

                        qry = "SELECT * FROM contas WHERE (Descricao = 'VENDAS ANDROID');";
                        if (publico.apiready)
                        {
                            string envio = publico.TextoTo64(qry);

                            string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                            result = Task.Run(() =>
                            {
                                result = publico.AcessarApi(obj, contexto, 0).Result;
                            }).Wait(publico.espera) && result;

                            if (!result)
                            {
                                erro = "Ler Conta: Erro api...";
                                return;
                            }
                            if (publico.dados.erro.Trim() != "")
                            {
                                erro = "Ler Conta(1): API: " + publico.dados.erro;
                                return;
                            }

                            tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                            if (tab == null)
                            {
                                erro = "Ler Conta(1): " + publico.erro;
                                return;
                            }
                            GC.Collect();
                        }

                        // Still missing after the insert, so the method stops without exporting
                        // anything and only warns through a toast.
                        if (tab.Rows.Count < 1)
                        {
                            Toast.MakeText(contexto, "Não há conta para receber os lançamentos...", ToastLength.Long).Show();
                            Toast.MakeText(contexto, "Não há conta para receber os lançamentos...", ToastLength.Long).Show();
                            return;
                        }
                    }
                    // The account id is taken from the first matching row.
                    caixa = long.Parse(tab.Rows[0]["Conta"].ToString());
                    tab.Dispose();
                }
                catch (Exception xi)
                {
                    Toast.MakeText(contexto, "Exportar vendas (2): " + xi.Message, ToastLength.Long).Show();
                    Toast.MakeText(contexto, "Exportar vendas (2): " + xi.Message, ToastLength.Long).Show();
                    return;
                }
                #endregion
                #region PROCURAR_CARGA
                try
                {
                    // The seller's most recent load not yet settled (Acertado false). Its Id and
                    // UID tag the load-side movements below.
                    qry = "SELECT Id, UID FROM carregamento WHERE ((Vendedor = " + publico.vendedor.ToString() + ") AND (Acertado = False)) ORDER BY Id DESC;";
                    if (publico.apiready)
                    {
                        string envio = publico.TextoTo64(qry);

                        string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                        result = Task.Run(() =>
                        {
                            result = publico.AcessarApi(obj, contexto, 0).Result;
                        }).Wait(publico.espera) && result;

                        if (!result)
                        {
                            erro = "Ler Carga: Erro api...";
                            return;
                        }
                        if (publico.dados.erro.Trim() != "")
                        {
                            erro = "Ler Carga: API: " + publico.dados.erro;
                            return;
                        }

                        tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                        GC.Collect();
                    }
                    carga = 0;
                    // Unlike the other reads, a null table is tolerated here and simply leaves
                    // carga at 0.
                    if (tab != null)
                    {
                        if (tab.Rows.Count > 0)
                        {
                            carga = long.Parse(tab.Rows[0][0].ToString());
                            uidcarga = EscaparSql(tab.Rows[0][1].ToString().Trim());
                        }
                        tab.Dispose();
                    }
                }
                catch (Exception uu)
                {
                    erro = "Procurar Carga (2): " + uu.Message;
                    return;
                }
                #endregion
                #region NUMEROS_VENDAS
                try
                {
                    // Same per-seller block as in ExportarVendas. For seller 3, order, receivable
                    // and movement numbers all fall between 300000000 and 399999999.
                    faixaini = publico.vendedor * 100000000L;
                    faixafim = publico.vendedor * 100000000L + 99999999L;
                    qry = "SELECT Controle FROM vendas WHERE (Controle BETWEEN " + faixaini.ToString() + " AND " + faixafim.ToString() + ") ORDER BY Controle DESC LIMIT 0,2;";
                    if (publico.apiready)
                    {
                        string envio = publico.TextoTo64(qry);

                        string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                        result = Task.Run(() =>
                        {
                            result = publico.AcessarApi(obj, contexto, 0).Result;
                        }).Wait(publico.espera) && result;

                        if (!result)
                        {
                            erro = "Ler Prx.Venda: Erro api...";
                            return;
                        }
                        if (publico.dados.erro.Trim() != "")
                        {
                            erro = "Ler Prx.Venda: API: " + publico.dados.erro;
                            return;
                        }

                        tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                        if (tab == null)
                        {
                            erro = "Ler Prx.Venda: " + publico.erro;
                            return;
                        }
                        GC.Collect();

                    }
                    // Next order number: the top Controle plus one, or faixaini + 1 when there is
                    // none or it cannot be parsed.
                    if (tab.Rows.Count > 0)
                    {
                        try
                        {
                            r1 = long.Parse(tab.Rows[0].ItemArray[0].ToString());
                            r1++;
                        }
                        catch (Exception)
                        {
                            r1 = faixaini + 1;
                        }
                    }
                    else
                    {
                        r1 = faixaini + 1;
                    }
                    tab.Dispose();
                }
                catch (Exception xo)
                {
                    erro = "Exportar vendas (3): " + xo.Message;
                    return;
                }
                #endregion
                #region NUMERO DE RECEBIMENTOS
                try
                {
                    // Receivable numbers use the same block but their own table, so r2 advances
                    // independently of r1.
                    qry = "SELECT Controle FROM areceber WHERE (Controle BETWEEN " + faixaini.ToString() + " AND " + faixafim.ToString() + ") ORDER BY Controle DESC LIMIT 0,2;";
                    if (publico.apiready)
                    {
                        string envio = publico.TextoTo64(qry);

                        string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                        result = Task.Run(() =>
                        {
                            result = publico.AcessarApi(obj, contexto, 0).Result;
                        }).Wait(publico.espera) && result;

                        if (!result)
                        {
                            erro = "Ler Prx.Conta: Erro api...";
                            return;
                        }
                        if (publico.dados.erro.Trim() != "")
                        {
                            erro = "Ler Prx.Conta: API: " + publico.dados.erro;
                            return;
                        }

                        tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                        if (tab == null)
                        {
                            erro = "Ler Prx.Conta: " + publico.erro;
                            return;
                        }
                        GC.Collect();

                    }
                    if (tab.Rows.Count > 0)
                    {
                        try
                        {
                            r2 = long.Parse(tab.Rows[0].ItemArray[0].ToString());
                            r2++;
                        }
                        catch (Exception)
                        {
                            r2 = faixaini + 1;
                        }
                    }
                    else
                    {
                        r2 = faixaini + 1;
                    }
                    tab.Dispose();
                }
                catch (Exception xp)
                {
                    erro = "Exportar vendas (4): " + xp.Message;
                    return;
                }
                #endregion
                #region NUMEROS_MOVTOS
                try
                {
                    // Stock movement numbers likewise come from movtoprodutos. r3 advances by one
                    // for each movement row generated.
                    qry = "SELECT CodMovimento FROM movtoprodutos WHERE (CodMovimento BETWEEN " + faixaini.ToString() + " AND " + faixafim.ToString() + ") ORDER BY CodMovimento DESC LIMIT 0,2;";
                    if (publico.apiready)
                    {
                        string envio = publico.TextoTo64(qry);

                        string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                        result = Task.Run(() =>
                        {
                            result = publico.AcessarApi(obj, contexto, 0).Result;
                        }).Wait(publico.espera) && result;

                        if (!result)
                        {
                            erro = "Ler Prx.Movto: Erro api...";
                            return;
                        }
                        if (publico.dados.erro.Trim() != "")
                        {
                            erro = "Ler Prx.Movto: API: " + publico.dados.erro;
                            return;
                        }

                        tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                        if (tab == null)
                        {
                            erro = "Ler Prx.Movto: " + publico.erro;
                            return;
                        }
                        GC.Collect();
                    }
                    if (tab.Rows.Count > 0)
                    {
                        try
                        {
                            r3 = long.Parse(tab.Rows[0].ItemArray[0].ToString());
                            r3++;
                        }
                        catch (Exception)
                        {
                            r3 = faixaini + 1;
                        }
                    }
                    else
                    {
                        r3 = faixaini + 1;
                    }
                    tab.Dispose();
                }
                catch (Exception xq)
                {
                    Toast.MakeText(contexto, "Exportar vendas (5): " + xq.Message, ToastLength.Long).Show();
                    Toast.MakeText(contexto, "Exportar vendas (5): " + xq.Message, ToastLength.Long).Show();
                    return;
                }
                #endregion

                for (cont = 0; cont <= vtvendas.Count - 1; cont++)
                {
                    try
                    {
                        cmdexc = "";
                        // Gives the sale a UID if it lacks one and saves it on the sale and its
                        // items. The duplicate check and every inserted row use it.
                        if (vtvendas[cont].uid == null || vtvendas[cont].uid == "")
                        {
                            vtvendas[cont].uid = Guid.NewGuid().ToString().Trim();
                            qry = "UPDATE Vendas SET uid = '" + vtvendas[cont].uid.Trim() + "' WHERE (IdVenda = " + vtvendas[cont].IdVenda.ToString() + ");";
                            ClasseLocal.ExecutarCMD(qry);
                            qry = "UPDATE VendasItens SET uid = '" + vtvendas[cont].uid.Trim() + "' WHERE (IdVenda = " + vtvendas[cont].IdVenda.ToString() + ");";
                            ClasseLocal.ExecutarCMD(qry);
                        }

                        uid = EscaparSql(vtvendas[cont].uid.Trim());

                        if (naofinanc)
                        {
                            xcaixa = 999;
                        }
                        else
                        {
                            xcaixa = 1;
                        }
                        if (vtvendas[cont].Data <= DateTime.Parse("01/01/2010"))
                        {
                            vtvendas[cont].Data = DateTime.Now;
                        }
                        // A sale whose client has no server id yet is listed as not sent and
                        // skipped. If no local client exists at all, the exception is caught below
                        // and the sale is skipped as well.
                        objeto = ClasseLocal.LocalizarUmCliente(vtvendas[cont].Cliente);
                        if (objeto.Novo)
                        {
                            naotransm = naotransm + "Não Transmitido " + vtvendas[cont].IdVenda.ToString() + "\n";
                            continue;
                        }

                        //PESQUISA A VENDA PARA NÃO INCLUIR EM DUPLICIDADE
                        qry = "SELECT * FROM vendas WHERE (UID = '" + uid + "');";
                        // Looks for an order already carrying this UID, so a sale accepted by an
                        // earlier run is not inserted twice.
                        if (publico.apiready)
                        {
                            string envio = publico.TextoTo64(qry);

                            string obj = "{ \"tipo\" : \"LERDADOS\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                            result = Task.Run(() =>
                            {
                                result = publico.AcessarApi(obj, contexto, 0).Result;
                            }).Wait(publico.espera) && result;

                            if (!result)
                            {
                                erro = "Venda Existe: Erro api...";
                                return;
                            }
                            if (publico.dados.erro.Trim() != "")
                            {
                                erro = "Venda Existe: API: " + publico.dados.erro;
                                return;
                            }

                            tab = publico.MontarTabela(publico.TextoFrom64(publico.dados.xsd), publico.TextoFrom64(publico.dados.xml), contexto);
                            if (tab == null)
                            {
                                erro = "Venda Existe: " + publico.erro;
                                return;
                            }
                            GC.Collect();
                        }
                        // Already on the server: the local sale is flagged and records the
                        // server's Controle as registro. r1 is not consumed.
                        if (tab.Rows.Count > 0)
                        {
                            qry = "UPDATE Vendas SET Troca = True, registro = " + tab.Rows[0]["Controle"].ToString() + " WHERE (IdVenda = " + vtvendas[cont].IdVenda.ToString() + ");";
                            ClasseLocal.ExecutarCMD(qry);
                            tab.Dispose();
                            continue;
                        }

                        tab.Dispose();
                        if (vtvendas[cont].nota == null)
                        {
                            nota = r1.ToString("0000000000");
                        }
                        else if (vtvendas[cont].nota.Trim() == "")
                        {
                            nota = r1.ToString("0000000000");
                        }
                        else
                        {
                            nota = vtvendas[cont].nota.Trim();
                        }

                        // ValorTotal is the gross value, VlrTotal plus VlrDesconto, while
                        // VlrMercadoria receives VlrTotal. FormaPagto is fixed to 'VER DET.', and
                        // the real method goes in DadosPagto.
                        qry = "INSERT INTO vendas (Controle, Cliente, Data, Nota, ValorTotal, Desconto, Acrescimo, FormaPagto, DadosPagto, NoParcelas, Filial, VlrMercadoria, Obs, Frete, Acessorias, Vendedor, Separador, Entrega, UID) VALUES (";
                        qry = qry + r1.ToString() + ", " + vtvendas[cont].Cliente.ToString() + ", '" + vtvendas[cont].Data.ToString("yyyy-MM-dd") + "', '" + EscaparSql(nota) + "',";
                        // Amounts use "0.00" with the current culture and a comma turned into a
                        // dot. For example, 12.5 becomes "12,50" and then "12.50"; this pattern
                        // has no thousands separator.
                        qry = qry + (vtvendas[cont].VlrTotal + vtvendas[cont].VlrDesconto).ToString("0.00").Replace(",", ".") + ", " + vtvendas[cont].VlrDesconto.ToString("0.00").Replace(",", ".") + ", " + vtvendas[cont].VlrFrete.ToString("0.00").Replace(",", ".") + ",";
                        qry = qry + "'VER DET.', '" + EscaparSql(vtvendas[cont].FormaPagto.Trim()) + "'," + xcaixa.ToString() + ", " + publico.filial.ToString() + ", " + vtvendas[cont].VlrTotal.ToString("0.00").Replace(",", ".") + ",";
                        qry = qry + "'ANDROID - " + EscaparSql(vtvendas[cont].Obs.Trim()) + "', 0, 0, " + publico.vendedor.ToString() + ", 0, '1991-01-01', '" + uid + "');";

                        cmdexc = cmdexc + qry + "_#_";


                        // A sale tied to an obra also gets a cliccpedidos row linking the obra to
                        // order r1, not yet invoiced.
                        if (vtvendas[cont].Obra != 0)
                        {
                            qry = "INSERT INTO cliccpedidos (ClienteCC, Pedido, Data, Faturado, DataFat, NossoNo) VALUES (" + vtvendas[cont].Obra.ToString() + ", " + r1.ToString() + ", '" + vtvendas[cont].Data.ToString("yyyy-MM-dd") + "', 0, NULL, '');";
                            cmdexc = cmdexc + qry + "_#_";
                        }

                        vtitens = ClasseLocal.ListarItens(vtvendas[cont].IdVenda);
                        if (vtitens != null)
                        {


                            //ITENS DA VENDA

                            for (rr1 = 0; rr1 < vtitens.Count; rr1++)
                            {
                                // The product's local cost feeds the item and movement values. An
                                // unknown product is costed at 0.
                                Pd = ClasseLocal.LocalizarUmProduto(vtitens[rr1].Produto);
                                if (Pd == null)
                                {
                                    Pd = new Produtos();
                                    Pd.Custo = 0.0;
                                }

                                try
                                {
                                    // A zero conversion factor becomes 1, so the quantity
                                    // multiplications below never zero out the movement.
                                    if (vtitens[rr1].fator == 0)
                                    { vtitens[rr1].fator = 1; }
                                }
                                catch (Exception)
                                {
                                    vtitens[rr1].fator = 1;
                                }

                                // Quantity keeps three decimals, unit price four and total two.
                                // Cost comes from the local product.
                                qry = "INSERT INTO vendasitens (Controle, ItemNo, Produto, Qtde, VlrUnitario, VlrTotal, Desconto, Cancelado, Custo, Vendedor, Grade, Descricao, Pedir, UID) VALUES (" + r1.ToString() + ", " + (rr1 + 1).ToString() + ", " + vtitens[rr1].Produto.ToString() + ", " + vtitens[rr1].Qtde.ToString("0.000").Replace(",", ".") + ", " + vtitens[rr1].Unitario.ToString("0.0000").Replace(",", ".") + ", " + vtitens[rr1].Total.ToString("0.00").Replace(",", ".") + ", 0, 0, " + Pd.Custo.ToString("0.0000").Replace(",", ".") + ", " + publico.vendedor.ToString() + ", '" + EscaparSql(vtitens[rr1].Grade.Trim()) + "', '', 0, '" + uid.Trim() + "');";

                                cmdexc = cmdexc + qry + "_#_";

                                // Stock effects are only generated when financial processing is
                                // on.
                                if (!naofinanc)
                                {
                                    // Outgoing movement of Qtde × fator units at cost. For
                                    // example, 2 boxes with factor 12 and cost 1.5 give a quantity
                                    // of 24 and a value of 36.00. CadastroPor carries the order
                                    // number.
                                    qry = "INSERT INTO movtoprodutos (CodMovimento, CodProduto, Grade, Data, QtdeEntrada, VlrEntrada, QtdeSaida, VlrSaida, Operacao, Ponto, CadastroPor, Filial, Lote, UID) VALUES (" + r3.ToString() + ", " + vtitens[rr1].Produto.ToString() + ", '" + EscaparSql(vtitens[rr1].Grade.Trim()) + "', '" + vtvendas[cont].Data.ToString("yyyy-MM-dd") + "', 0, 0, " + (vtitens[rr1].Qtde * vtitens[rr1].fator).ToString("0.000").Replace(",", ".") + ", " + (vtitens[rr1].Qtde * vtitens[rr1].fator * Pd.Custo).ToString("0.00").Replace(",", ".") + ", 'VENDAS', 'PDV', " + r1.ToString() + ", " + publico.filial.ToString() + ", 0, '" + uid + "');";
                                    cmdexc = cmdexc + qry + "_#_";
                                    r3++;

                                    // With an open load, the goods come out of the load rather
                                    // than the warehouse.
                                    if (carga != 0)//TEM QUE BAIXAR DO DO ESTOQUE VENDIDO
                                    {
                                        // Matching entry movement tagged 'CARGA', with the order
                                        // number in Lote and the load's UID. It consumes the next
                                        // r3.
                                        qry = "INSERT INTO movtoprodutos (CodMovimento, CodProduto, Grade, Data, QtdeEntrada, VlrEntrada, QtdeSaida, VlrSaida, Operacao, Ponto, CadastroPor, Filial, Lote, UID) VALUES (" + r3.ToString() + ", " + vtitens[rr1].Produto.ToString() + ", '" + EscaparSql(vtitens[rr1].Grade.Trim()) + "', '" + vtvendas[cont].Data.ToString("yyyy-MM-dd") + "', " + (vtitens[rr1].Qtde * vtitens[rr1].fator).ToString("0.000").Replace(",", ".") + ", " + (vtitens[rr1].Qtde * vtitens[rr1].fator * Pd.Custo).ToString("0.00").Replace(",", ".") + ", 0, 0, 'CARGA', 'EST', 0, " + publico.filial.ToString() + ", " + r1.ToString() + ", '" + uidcarga.Trim() + "');";
                                        cmdexc = cmdexc + qry + "_#_";
                                        r3++;

                                        // Records the sale against the load: quantity in units,
                                        // plus unit price and total, for order r1.
                                        qry = "INSERT INTO carregamento_vendas SELECT 0 AS Id, " + carga.ToString() + " AS Carregamento, " + vtitens[rr1].Produto.ToString() + " AS Produto, " + (vtitens[rr1].Qtde * vtitens[rr1].fator).ToString("0.000").Replace(",", ".") + " AS Qtde, " + vtitens[rr1].Unitario.ToString("0.0000").Replace(",", ".") + " AS Unitario, " + vtitens[rr1].Total.ToString("0.00").Replace(",", ".") + " AS Valor, '" + vtvendas[cont].Data.ToString("yyyy-MM-dd") + "' AS Data, " + r1.ToString() + " AS Pedido;";
                                        cmdexc = cmdexc + qry + "_#_";

                                        // Lowers the load balance for this product by the units
                                        // sold and their value.
                                        qry = "UPDATE carregamento_saldo SET Saldo = Saldo - " + (vtitens[rr1].Qtde * vtitens[rr1].fator).ToString("0.000").Replace(",", ".") + ", Valor = Valor - " + vtitens[rr1].Total.ToString("0.00").Replace(",", ".") + "WHERE ((Carregamento = " + carga.ToString() + ") AND (Produto = " + vtitens[rr1].Produto.ToString() + "));";
                                        cmdexc = cmdexc + qry + "_#_";

                                    }

                                    // Without a load, both the product's total stock and the stock
                                    // of the current filial are reduced.
                                    if (carga == 0)//TEM QUE BAIXAR DO ESTOQUE REAL
                                    {
                                        qry = "UPDATE produtos SET Estoque = Estoque - " + (vtitens[rr1].Qtde * vtitens[rr1].fator).ToString("0.000").Replace(",", ".") + " WHERE (CodProduto = " + vtitens[rr1].Produto.ToString() + ");";
                                        cmdexc = cmdexc + qry + "_#_";
                                        qry = "UPDATE estoques SET Qtde = Qtde - " + (vtitens[rr1].Qtde * vtitens[rr1].fator).ToString("0.000").Replace(",", ".") + " WHERE ((Produto = " + vtitens[rr1].Produto.ToString() + ") AND (Filial = " + publico.filial.ToString() + "));";
                                        cmdexc = cmdexc + qry + "_#_";
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception xr)
                    {
                        // Any failure while building the sale skips it. Nothing has been sent for
                        // it, but r3 keeps any values it already advanced to.
                        erro = "Exportar vendas (6): " + xr.ToString() + "\n" + qry + "\n" + xr.StackTrace;
                        continue;
                    }


                    //ITENS FINANCEIROS
                    try
                    {
                        // Payments recorded for the sale. They produce financial rows only when
                        // naofinanc is off.
                        vtpagtos = ClasseLocal.ListarPagamentos(vtvendas[cont].IdVenda);
                        if (vtpagtos != null)
                        {
                            if (!naofinanc)
                            {
                                for (rr2 = 0; rr2 < vtpagtos.Count; rr2++)
                                {
                                    // The carteira's Sigla picks the pair of movement codes used
                                    // for the two cash entries.
                                    CCe = ClasseLocal.LocalizarUmaCarteira(vtpagtos[rr2].carteira);
                                    tmacred = TipoMovS(CCe.Sigla);
                                    tmadeb = TipoMovX(CCe.Sigla);

                                    // Payments of zero value generate no rows.
                                    if (vtpagtos[rr2].valor != 0.0)
                                    {
                                        // A payment without an installment schedule is treated as
                                        // settled on the sale date. The receivable is written as
                                        // fully paid and a matching receipt is recorded.
                                        if (vtpagtos[rr2].parcelas.Trim() == "")
                                        {
                                            // Documento is r1 padded to at least eight digits, so
                                            // 42 becomes 00000042. Gerado links the receivable to
                                            // order r1.
                                            qry = "INSERT INTO areceber (Controle, Cliente, Origem, Documento, Emissao, Vencto, Valor, Pago, Juros, Desconto, Condicao, Carteira, Gerado, Filial, Obs, DtaPagto, UID) VALUES (" + r2.ToString() + ", " + vtvendas[cont].Cliente.ToString() + ", 'PDV', '" + string.Format("{0:00000000}", r1) + "', '" + vtvendas[cont].Data.ToString("yyyy-MM-dd") + "', '" + string.Format("{0:yyyy-MM-dd}", vtvendas[cont].Data) + "', " + vtpagtos[rr2].valor.ToString("0.00").Replace(",", ".") + ", " + vtpagtos[rr2].valor.ToString("0.00").Replace(",", ".") + ", 0, 0, 'P', " + vtpagtos[rr2].carteira.ToString() + ", " + r1.ToString() + ", " + publico.filial.ToString() + ", 'ANDROID - " + EscaparSql(vtvendas[cont].Obs.Trim()) + "', '" + string.Format("{0:yyyy-MM-dd}", vtvendas[cont].Data) + "', '" + uid + "');";
                                            cmdexc = cmdexc + qry + "_#_";
                                            qry = "INSERT INTO recebimentos (Sequencia, Conta, Data, Valor, Desconto, Juros, Filial, Obs, UID, Carteira) VALUES (0, " + r2.ToString() + ", '" + string.Format("{0:yyyy-MM-dd}", vtvendas[cont].Data) + "', " + vtpagtos[rr2].valor.ToString("0.00").Replace(",", ".") + ", 0, 0, " + publico.filial.ToString() + ", 'FEITO PELO ANDROID', '" + uid + "', " + vtpagtos[rr2].carteira.ToString() + ");";
                                            cmdexc = cmdexc + qry + "_#_";
                                            r2++;
                                        }
                                        else
                                        {
                                            // Installment payments carry an XML list of par
                                            // elements, each with a vencto in dd/MM/yyyy and a
                                            // valor. Each par becomes an open receivable.
                                            xpedpar.LoadXml(vtpagtos[rr2].parcelas);

                                            for (rr1 = 0; rr1 < xpedpar.GetElementsByTagName("par").Count; rr1++)
                                            {
                                                xdocpar.LoadXml(xpedpar.GetElementsByTagName("par").Item(rr1).OuterXml);
                                                // In this format the slash stands for the current
                                                // culture's date separator.
                                                xvenc = DateTime.ParseExact(xdocpar.GetElementsByTagName("vencto").Item(0).InnerText.Trim(), "dd/MM/yyyy", CultureInfo.CurrentCulture);
                                                // The installment value is parsed with the current
                                                // culture's number rules.
                                                xvalr = double.Parse(xdocpar.GetElementsByTagName("valor").Item(0).InnerText.Trim());

                                                // Open receivable: nothing paid, Condicao 'A', no
                                                // payment date. r2 advances once per installment.
                                                qry = "INSERT INTO areceber (Controle, Cliente, Origem, Documento, Emissao, Vencto, Valor, Pago, Juros, Desconto, Condicao, Carteira, Gerado, Filial, Obs, DtaPagto, UID) VALUES (" + r2.ToString() + ", " + vtvendas[cont].Cliente.ToString() + ", 'PDV', '" + string.Format("{0:00000000}", r1) + "', '" + vtvendas[cont].Data.ToString("yyyy-MM-dd") + "', '" + xvenc.ToString("yyyy-MM-dd") + "', " + xvalr.ToString("0.00").Replace(",", ".") + ", 0, 0, 0, 'A', " + vtpagtos[rr2].carteira.ToString() + ", " + r1.ToString() + ", " + publico.filial.ToString() + ", 'ANDROID - " + EscaparSql(vtvendas[cont].Obs.Trim()) + "', NULL, '" + uid.Trim() + "');";
                                                cmdexc = cmdexc + qry + "_#_";
                                                r2++;
                                            }
                                        }

                                        // Two cash movements with the same value are written into
                                        // the Entrada column. They differ only in Movto, which
                                        // uses the codes from TipoMovS and TipoMovX. Both point to
                                        // order r1 and to the cash account.
                                        qry = "INSERT INTO movtocaixa (Controle, Data, Historico, Entrada, Saida, Movto, Conta, Hora, Terminal, Filial, Alocacao, Pedido, UID, CCusto) VALUES (0, '" + vtvendas[cont].Data.ToString("yyyy-MM-dd") + "', 'Ped. " + r1.ToString() + " ANDROID - " + EscaparSql(CCe.Descricao.Trim()) + "', " + vtpagtos[rr2].valor.ToString("0.00").Replace(",", ".") + ", 0, '" + tmacred + "', " + r1.ToString() + ", '" + DateTime.Now.ToString("HH:mm") + "', " + publico.vendedor.ToString() + ", " + publico.filial.ToString() + ", " + caixa.ToString() + ", " + r1.ToString() + ", '" + uid.Trim() + "', 0);";
                                        cmdexc = cmdexc + qry + "_#_";

                                        qry = "INSERT INTO movtocaixa (Controle, Data, Historico, Entrada, Saida, Movto, Conta, Hora, Terminal, Filial, Alocacao, Pedido, UID, CCusto) VALUES (0, '" + vtvendas[cont].Data.ToString("yyyy-MM-dd") + "', 'Ped. " + r1.ToString() + " ANDROID - " + EscaparSql(CCe.Descricao.Trim()) + "', " + vtpagtos[rr2].valor.ToString("0.00").Replace(",", ".") + ", 0, '" + tmadeb + "', " + r1.ToString() + ", '" + DateTime.Now.ToString("HH:mm") + "', " + publico.vendedor.ToString() + ", " + publico.filial.ToString() + ", " + caixa.ToString() + ", " + r1.ToString() + ", '" + uid.Trim() + "', 0);";
                                        cmdexc = cmdexc + qry + "_#_";
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception tr)
                    {
                        // A financial failure, for example a carteira that cannot be found, skips
                        // the sale. The sale is listed in naotransm and nothing is sent for it.
                        erro = "Exportar vendas (C): " + tr.Message;
                        naotransm = naotransm + "Não Transmitido " + vtvendas[cont].IdVenda.ToString() + ": " + tr.Message + "\n";
                        continue;
                    }


                    //SERVIDOR

                    try
                    {
                        // The whole sale goes to the server as one TRANSACAO. A failure returns at
                        // once and leaves this sale and all later ones pending.
                        if (publico.apiready)
                        {
                            string envio = publico.TextoTo64(cmdexc);

                            string obj = "{ \"tipo\" : \"TRANSACAO\", \"comando\" : \"" + envio + "\", \"nomebd\" : \"" + publico.nomebd.Trim() + "\" }";

                            result = Task.Run(() =>
                            {
                                result = publico.AcessarApi(obj, contexto, 0).Result;
                            }).Wait(publico.espera) && result;

                            if (!result)
                            {
                                erro = "Gravar Venda " + r1.ToString() + ": Erro api...";
                                return;
                            }
                            if (publico.dados.erro.Trim() != "")
                            {
                                erro = "Gravar Venda " + r1.ToString() + ": API: " + publico.dados.erro;
                                return;
                            }
                            GC.Collect();
                        }
                    }
                    catch (Exception qq)
                    {
                        erro = "Exportar vendas (T): " + qq.Message + "\nVendas Exportadas...\n" + qry;
                        return;
                    }

                    try
                    {
                        // Flags the sale as sent and stores the order number it received. Only
                        // after this does r1 move on.
                        qry = "UPDATE Vendas SET Troca = True, registro = " + r1.ToString() + " WHERE (IdVenda = " + vtvendas[cont].IdVenda.ToString() + ");";
                        if (!ClasseLocal.ExecutarCMD(qry))
                        {
                            erro = ClasseLocal.resultado;
                            return;
                        }
                    }
                    catch (Exception tt)
                    {
                        erro = "Exportar vendas (7): " + tt.Message;
                        return;
                    }
                    r1++;
                }

                // Reports the number of sales listed, followed by the lines for sales that were
                // not sent.
                erro = vtvendas.Count.ToString() + " vendas exportadas.\n" + naotransm;

                GC.Collect();
            }
            catch (Exception tu)
            {
                erro = "Exportar vendas (G): " + tu.Message;
            }
        }
        /// <summary>
        /// Maps a carteira Sigla to the code for the first cash movement. Most codes map to
        /// themselves, PRZ maps to VPZ and VAL to VLE, and any other value, including null, gives
        /// VIS.
        /// </summary>
        public static string TipoMovS(string sigla)
        {
            switch (sigla)
            {
                case ("VIS"):
                    return "VIS";
                case ("PIX"):
                    return "PIX";
                case ("CRD"):
                    return "CRD";
                case ("CDB"):
                    return "CDB";
                case ("CHQ"):
                    return "CHQ";
                case ("PRZ"):
                    return "VPZ";
                case ("CRP"):
                    return "CRP";
                case ("VAL"):
                    return "VLE";
                default:
                    return "VIS";
            }
        }
        /// <summary>
        /// Gives the second cash movement code for a Sigla. CRD and CRP both map to XVR, and
        /// anything unlisted gives XVV.
        /// </summary>
        public static string TipoMovX(string sigla)
        {
            switch (sigla)
            {
                case ("VIS"):
                    return "XVV";
                case ("PIX"):
                    return "XVX";
                case ("CRD"):
                    return "XVR";
                case ("CDB"):
                    return "XVD";
                case ("CHQ"):
                    return "XVC";
                case ("PRZ"):
                    return "XVP";
                case ("CRP"):
                    return "XVR";
                case ("VAL"):
                    return "XVL";
                default:
                    return "XVV";
            }
        }
    }
}
