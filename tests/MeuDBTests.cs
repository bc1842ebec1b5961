/*
 * These tests exercise MeuDB through its public methods. Each test uses its own MeuDB over the
 * file janusrs.db in the Dados folder. Rows are written with the Incluir methods and read back
 * with the Localizar, Listar and Prx methods. Failures do not throw: a method returns null or
 * false and leaves the reason in resultado. One test counts the open file handles of the process
 * to check that connections are closed between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  /// <summary>The local database rules the screens rest on.</summary>
  public class MeuDBTests : Teste
  {
    readonly MeuDB db = new MeuDB();

    /// <summary>
    /// All text columns are empty apart from the name and price table "V". Novo and Atual decide
    /// which send list a client appears in.
    /// </summary>
    static Clientes Cliente(long codigo, string nome, bool novo, bool atual) =>
      new Clientes { Cliente = codigo, Nome = nome, Fantasia = "", CNPJ = "", IE = "", Preco = "V", pagtos = "", Novo = novo, Atual = atual };

    [Fact]
    public void CriarDBDeNovoGuardaOQueJaHavia()
    {
      db.IncluirCliente(Cliente(7, "MARIA", false, false));

      // CriarDB run over an existing database keeps the rows already there.
      Assert.True(db.CriarDB());
      Assert.Equal("OK", db.resultado);
      Assert.Equal("MARIA", db.LocalizarUmCliente(7).Nome);
    }

    [Fact]
    public void VendaEItemSaoNumeradosAPartirDoMaiorJaGravado()
    {
      // On an empty database, both the next sale number and the next item number are 1.
      Assert.Equal((1L, 1L), (db.PrxVenda(), db.PrxItem()));

      // The date, note and registro given here are not kept, as the read-back further down shows.
      db.IncluirVenda(new Vendas { IdVenda = 41, Cliente = 7, Data = new DateTime(2005, 1, 1), FormaPagto = "", Obs = "", uid = "v", nota = "123", registro = 9 });
      db.IncluirItem(new VendasItens { IdVenda = 41, Produto = 5, Qtde = 2, Total = 10 });
      db.IncluirItem(new VendasItens { IdVenda = 41, Produto = 6, Qtde = 1, Total = 4.5 });

      // The next sale is the highest stored IdVenda plus one, 41 + 1 = 42. Two items are stored,
      // so the next item is 3.
      Assert.Equal((42L, 3L), (db.PrxVenda(), db.PrxItem()));
      Vendas v = db.LocalizarUmaVenda(41);
      Assert.Equal(DateTime.Today, v.Data.Date);
      Assert.Equal(("", 0L), (v.nota, v.registro));
      // The total of the sale's items is 10 + 4.5.
      Assert.Equal(14.5, db.TotalItens(41));
    }

    [Fact]
    public void ClientesNovosEAntigosParaEnviar()
    {
      db.IncluirCliente(Cliente(10, "JA NO SERVIDOR", false, false));
      db.IncluirCliente(Cliente(11, "ALTERADO", false, true));
      // PrxCliente numbers new clients in a range of its own, here 99000012 and then 99000013.
      db.IncluirCliente(Cliente(db.PrxCliente(), "NOVO 1", true, false));
      db.IncluirCliente(Cliente(db.PrxCliente(), "NOVO 2", true, false));

      // Only clients marked Novo are listed, with the highest code first.
      Assert.Equal(new[] { "NOVO 2 99000013", "NOVO 1 99000012" }, db.ListarClientesNovos().Select(c => c.Nome + " " + c.Cliente));
      // Changed clients (Atual but not Novo) are listed. Client 10, with neither flag set, is in
      // neither list.
      Assert.Equal(new[] { "ALTERADO" }, db.ListarClientesAntigos().Select(c => c.Nome));
    }

    [Fact]
    public void PagamentosDeUmaVendaEOsSemVenda()
    {
      db.IncluirVenda(new Vendas { IdVenda = 1, Cliente = 7, FormaPagto = "", Obs = "", uid = "v1" });
      db.IncluirPagto(new Pagamentos { venda = 1, carteira = 1, valor = 60, parcelas = "", uid = "a" });
      db.IncluirPagto(new Pagamentos { venda = 1, carteira = 2, valor = 40, parcelas = "", uid = "b" });
      // No sale 2 exists, so this payment is the only orphan.
      db.IncluirPagto(new Pagamentos { venda = 2, carteira = 1, valor = 15, parcelas = "", uid = "c" });

      // Sorted in the test because the listing order is not fixed.
      Assert.Equal(new[] { "a", "b" }, db.ListarPagamentos(1).Select(p => p.uid).OrderBy(u => u));
      Assert.Equal(new[] { "c" }, db.ListarPagamentosOrfaos().Select(p => p.uid));
    }

    /// <summary>
    /// readlink from libc turns each /proc/self/fd entry into the path it points to, so this check
    /// runs only on Linux.
    /// </summary>
    [DllImport("libc")]
    static extern int readlink(string caminho, byte[] destino, int tamanho);

    /// <summary>The handles this process holds open on the local database file.</summary>
    static int Abertos() => Directory.GetFiles("/proc/self/fd").Count(fd =>
    {
      var b = new byte[4096];
      int n = readlink(fd, b, b.Length);
      // readlink returns a byte count and does not add a terminator, so only n bytes are decoded.
      return n > 0 && Encoding.UTF8.GetString(b, 0, n) == Path.Combine(Dados, "janusrs.db");
    });

    [Fact]
    public void CadaChamadaFechaAConexaoDaAnterior()
    {
      int antes = Abertos();
      for (int i = 0; i < 10; i++)
        db.LocalizarUmCliente(7);
      // After ten lookups at most one extra handle may remain, for the latest call.
      Assert.InRange(Abertos() - antes, 0, 1);
    }

    [Fact]
    public void CopiaDoBancoTemOsMesmosBytes()
    {
      // The 3000 bytes count 0 to 255 over and over. They are not a valid database, so the copy is
      // compared byte for byte.
      byte[] banco = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
      File.WriteAllBytes(Path.Combine(Dados, "janusrs.db"), banco);

      // The call returns the data folder and also writes the backup named with the current month.
      Assert.Equal(Dados, db.LocalArquivo());
      Assert.Equal(banco, File.ReadAllBytes(Path.Combine(Dados, "janusrsbck" + DateTime.Now.ToString("MM") + ".db")));
    }

    [Fact]
    public void FalhasVoltamComoNuloOuFalsoComOMotivoEmResultado()
    {
      // Client 99 was never written, so the lookup returns null and resultado names the method.
      Assert.Null(db.LocalizarUmCliente(99));
      Assert.StartsWith("Erro (LocalizarUmCliente): ", db.resultado);

      Assert.False(db.ExecutarCMD("UPDATE NaoExiste SET x = 1;"));
      Assert.StartsWith("Erro (ExecutarCMD): ", db.resultado);
    }
  }
}
