// Stand-in of the back-office server: POST /api/geral (CONECTADO, LERDADOS, EXECUTAR, TRANSACAO) run for real on MariaDB.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servidor
{
    /// <summary>Reply read by the app's class retorno: every member is always a string.</summary>
    public class Resposta
    {
        public string msg = "";
        public string erro = "";
        public string xsd = "";
        public string xml = "";
    }

    public static class Program
    {
        // Separator the app puts after each statement of a TRANSACAO batch.
        const string Separador = "_#_";

        static string dbHost, dbPort, dbUser, dbPass, dbPadrao;
        static readonly object trava = new object();

        static string Env(string nome, string padrao)
        {
            var v = Environment.GetEnvironmentVariable(nome);
            return string.IsNullOrEmpty(v) ? padrao : v;
        }

        public static int Main(string[] args)
        {
            dbHost = Env("DB_HOST", "127.0.0.1");
            dbPort = Env("DB_PORT", "3306");
            dbUser = Env("DB_USER", "vendedor");
            dbPass = Env("DB_PASS", "vendedor");
            dbPadrao = Env("DB_NAME", "sellerdb");
            var prefixos = Env("SERVIDOR_PREFIXOS", "http://127.0.0.1:63313/ http://localhost:63313/")
                .Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

            var ouvinte = new HttpListener();
            foreach (var p in prefixos) ouvinte.Prefixes.Add(p);
            try { ouvinte.Start(); }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Servidor: cannot listen on " + string.Join(" ", prefixos) + ": " + ex.Message);
                return 1;
            }
            Log("listening on " + string.Join(" ", prefixos) + "; MariaDB " + dbUser + "@" + dbHost + ":" + dbPort + ", default database " + dbPadrao);

            while (ouvinte.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = ouvinte.GetContext(); }
                catch (Exception ex) { Log("accept: " + ex.Message); continue; }
                ThreadPool.QueueUserWorkItem(_ => Atender(ctx));
            }
            return 0;
        }

        static void Log(string texto)
        {
            lock (trava) Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + texto);
        }

        static void Atender(HttpListenerContext ctx)
        {
            var r = new Resposta();
            int status = 200;
            try
            {
                var caminho = ctx.Request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
                if (ctx.Request.HttpMethod != "POST" || caminho != "/api/geral")
                {
                    status = 404;
                    r.erro = "not found: " + ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath;
                }
                else
                {
                    string corpo;
                    using (var sr = new StreamReader(ctx.Request.InputStream, new UTF8Encoding(false)))
                        corpo = sr.ReadToEnd();
                    r = Processar(corpo);
                }
            }
            catch (Exception ex)
            {
                r = new Resposta { erro = ex.Message };
            }
            try
            {
                var bytes = new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(r));
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception ex) { Log("reply: " + ex.Message); }
        }

        static string Campo(JObject o, string nome)
        {
            var t = o.GetValue(nome, StringComparison.OrdinalIgnoreCase);
            return t == null || t.Type == JTokenType.Null ? "" : t.ToString();
        }

        static string Conexao(string banco, int timeoutConexao = 15)
        {
            var b = new MySqlConnectionStringBuilder
            {
                Server = dbHost,
                Port = uint.Parse(dbPort),
                UserID = dbUser,
                Password = dbPass,
                Database = banco,
                CharacterSet = "utf8mb4",
                SslMode = MySqlSslMode.None,
                ConnectionTimeout = (uint)timeoutConexao,
                DefaultCommandTimeout = 180,
                AllowUserVariables = true,
                ConvertZeroDateTime = true,
            };
            return b.ConnectionString;
        }

        /// <summary>Handles one request body: { "tipo": ..., "comando": base64(UTF-8 SQL), "nomebd": ... }.</summary>
        public static Resposta Processar(string corpo)
        {
            var r = new Resposta();
            string tipo = "", sql = "", banco = "";
            try
            {
                var o = JObject.Parse(corpo);
                tipo = Campo(o, "tipo").Trim().ToUpperInvariant();
                banco = Campo(o, "nomebd").Trim();
                if (banco == "") banco = dbPadrao;
                sql = new UTF8Encoding(false).GetString(Convert.FromBase64String(Campo(o, "comando").Trim()));
                if (sql.Length > 0 && sql[0] == '\uFEFF') sql = sql.Substring(1);

                switch (tipo)
                {
                    case "CONECTADO":
                        using (var c = new MySqlConnection(Conexao(banco, 2))) c.Open();
                        r.msg = "CONECTADO";
                        break;
                    case "LERDADOS":
                        Ler(banco, sql, r);
                        break;
                    case "EXECUTAR":
                        using (var c = new MySqlConnection(Conexao(banco)))
                        {
                            c.Open();
                            using (var cmd = new MySqlCommand(sql, c)) cmd.ExecuteNonQuery();
                        }
                        break;
                    case "TRANSACAO":
                        Transacao(banco, sql);
                        break;
                    default:
                        r.erro = "unknown tipo: " + tipo;
                        break;
                }
            }
            catch (Exception ex)
            {
                r.erro = ex.Message;
                r.xsd = r.xml = "";
                // CONECTADO failing: msg carries the reason (the app shows msg when it is not CONECTADO).
                if (tipo == "CONECTADO") r.msg = ex.Message;
            }
            var trecho = sql.Replace("\r", " ").Replace("\n", " ");
            if (trecho.Length > 160) trecho = trecho.Substring(0, 160) + "...";
            Log(tipo + " [" + banco + "] " + trecho + (r.erro == "" ? " -> ok" : " -> ERRO: " + r.erro));
            return r;
        }

        /// <summary>Runs the SELECT and puts the DataTable into xsd/xml, each base64 of UTF-8 text.</summary>
        static void Ler(string banco, string sql, Resposta r)
        {
            var t = new DataTable("Tabela");
            using (var c = new MySqlConnection(Conexao(banco)))
            {
                c.Open();
                using (var ad = new MySqlDataAdapter(sql, c)) ad.Fill(t);
            }
            // Dates travel as written in the database, not shifted by the server's time zone.
            foreach (DataColumn col in t.Columns)
                if (col.DataType == typeof(DateTime)) col.DateTimeMode = DataSetDateTime.Unspecified;
            var s1 = new StringWriter();
            t.WriteXmlSchema(s1);
            var s2 = new StringWriter();
            t.WriteXml(s2);
            var utf8 = new UTF8Encoding(false);
            r.xsd = Convert.ToBase64String(utf8.GetBytes(s1.ToString()));
            r.xml = Convert.ToBase64String(utf8.GetBytes(s2.ToString()));
        }

        /// <summary>Runs every statement of the batch in one transaction: all or nothing.</summary>
        static void Transacao(string banco, string sql)
        {
            var partes = new List<string>();
            foreach (var p in sql.Split(new[] { Separador }, StringSplitOptions.None))
                if (p.Trim() != "") partes.Add(p.Trim());
            using (var c = new MySqlConnection(Conexao(banco)))
            {
                c.Open();
                var tx = c.BeginTransaction();
                try
                {
                    foreach (var p in partes)
                        using (var cmd = new MySqlCommand(p, c, tx)) cmd.ExecuteNonQuery();
                    tx.Commit();
                }
                catch
                {
                    try { tx.Rollback(); } catch { }
                    throw;
                }
            }
        }
    }
}
