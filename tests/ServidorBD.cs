using System.Data;
using MySql.Data.MySqlClient;

namespace DaltaTro.Tests
{
  /// <summary>
  /// The back-office database (sellerdb on the MariaDB that stubs/Servidor/setup.sh starts), read and
  /// written directly by the tests: rows a test needs on the server, and what reached it.
  /// </summary>
  static class ServidorBD
  {
    const string Conexao = "Server=127.0.0.1; Port=3306; Database=sellerdb; User Id=vendedor; Password=vendedor; SslMode=None; CharSet=utf8mb4";

    /// <summary>Runs one statement; the values go in as @p0, @p1 ...</summary>
    public static void Executar(string sql, params object[] valores)
    {
      using (var c = new MySqlConnection(Conexao))
      using (var cmd = new MySqlCommand(sql, c))
      {
        for (int i = 0; i < valores.Length; i++)
          cmd.Parameters.AddWithValue("@p" + i, valores[i]);
        c.Open();
        cmd.ExecuteNonQuery();
      }
    }

    public static DataTable Ler(string sql, params object[] valores)
    {
      var t = new DataTable();
      using (var c = new MySqlConnection(Conexao))
      using (var ad = new MySqlDataAdapter(sql, c))
      {
        for (int i = 0; i < valores.Length; i++)
          ad.SelectCommand.Parameters.AddWithValue("@p" + i, valores[i]);
        ad.Fill(t);
      }
      return t;
    }

    public static object Valor(string sql, params object[] valores)
    {
      var t = Ler(sql, valores);
      return t.Rows.Count == 0 ? null : t.Rows[0][0];
    }

    /// <summary>Empties the tables (table names are the test's own constants).</summary>
    public static void Limpar(params string[] tabelas)
    {
      foreach (string t in tabelas)
        Executar("DELETE FROM " + t);
    }
  }
}
