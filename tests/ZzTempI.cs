using System;
using Android.Host;
using Android.App;
using Android.Preferences;
using DaltaTro.Resources.DataHelper;
using Xunit;
namespace DaltaTro.Tests
{
  public class ZzTempI : Teste
  {
    [Fact]
    public void Temp()
    {
      ServidorBD.Limpar("clientes","clientescc","orcamentos","orcamentositens","clientesporvendedor");
      var e = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();
      e.PutString("servidor", "127.0.0.1"); e.PutString("user", "janus"); e.PutString("senha", "janus"); e.PutString("esquema", "sellerdb");
      e.PutLong("porta", 3306); e.PutLong("vendedor", 7); e.PutLong("filial", 1); e.PutBoolean("exppedidos", false); e.PutInt("espera", 30); e.Apply();
      var db = new MeuDB();
      ServidorBD.Executar("INSERT INTO clientes (Cliente, Nome) VALUES (101, 'ANA LIMA')");
      ServidorBD.Executar("INSERT INTO clientescc (Id, Cliente, Descricao) VALUES (501, 101, 'OBRA CENTRO')");
      db.IncluirCliente(new Clientes { Cliente = 101, Nome = "ANA X", Fantasia = "A", CNPJ = "", IE = "", Logradouro = "R", Numero = "1", Complemento = "", Bairro = "B", Cidade = "C", UF = "SP", Fone1 = "", Fone2 = "", EMail = "", Preco = "V", pagtos = "", Novo = false, Atual = true });
      db.IncluirObra(new Obras { id = 501, cliente = 101, descricao = "OBRA MUDADA", endereco = "RUA Z", nova = false });
      db.IncluirObra(new Obras { id = 99000001, cliente = 101, descricao = "OBRA NOVA", endereco = "RUA C", nova = true });
      db.IncluirProduto(new Produtos { Produto = 10, Descricao = "AGUA", Grupo = "B", Unidade = "UN", Imagem = "", Image1 = "", ncm = "" });
      db.IncluirVenda(new Vendas { IdVenda = 1, Data = DateTime.Today, Cliente = 101, VlrMerc = 5, VlrTotal = 5, FormaPagto = "DIN", Obs = "" });
      db.IncluirItem(new VendasItens { IdVenda = 1, Produto = 10, Descricao = "AGUA", Qtde = 2, Unitario = 2.5, Total = 5, Grade = "", fator = 1 });
      Device.Start(typeof(aComunic));
      Rodar("click btnExpCli");
      Console.WriteLine("EXPCLI: " + Tela);
      Rodar("click btnExpVen");
      Console.WriteLine("EXPVEN: " + Tela);
      foreach (var q in new[]{"SELECT Nome FROM clientes", "SELECT CONCAT(Id,' ',Descricao,' ',IFNULL(Obs,'')) FROM clientescc", "SELECT CONCAT(Orcamento,' ',ValorTotal) FROM orcamentos", "SELECT COUNT(*) FROM orcamentositens"})
        foreach (System.Data.DataRow r in ServidorBD.Ler(q).Rows) Console.WriteLine("ROW " + r[0]);
      Rodar("click btnEMPENHAR", "dialog O K");
      System.Threading.Thread.Sleep(3000);
      Console.WriteLine("EMP: " + Tela);
    }
  }
}
