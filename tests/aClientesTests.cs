/*
 * These tests store two clients with different price tables, open the client list, filter it and
 * tap a client. The choice is checked in the shared preferences and in the static fields on
 * publico that the order reads.
 */
using Android.App;
using Android.Host;
using Android.Preferences;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  public class aClientesTests : Teste
  {
    public aClientesTests()
    {
      MeuDB db = new MeuDB();
      // Each tuple gives a client's code, name and price table, and the name is used as the trade
      // name too.
      foreach (var (codigo, nome, preco) in new[] { (123L, "LOJA UM", "A"), (456L, "MERCADO DOIS", "V") })
        db.IncluirCliente(new Clientes
        {
          Cliente = codigo, Nome = nome, Fantasia = nome, CNPJ = "", IE = "", Logradouro = "", Numero = "", Complemento = "",
          Bairro = "", Cidade = "", UF = "", Fone1 = "", Fone2 = "", EMail = "", Preco = preco, pagtos = ""
        });
    }

    [Fact]
    public void LocalizarFiltraEUmToqueEscolheOClienteParaOPedido()
    {
      Device.Start(typeof(aClientes));
      Assert.Contains("LOJA UM", Tela);
      Assert.Contains("MERCADO DOIS", Tela);

      // The lowercase filter still finds the client in capitals, so the search ignores case.
      Rodar("type tFiltro loja", "click bLoc");
      Assert.DoesNotContain("MERCADO DOIS", Tela);
      Rodar("item listCli 0");

      Assert.Null(Device.Current);
      var config = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
      // The tapped client's code and name go to the preferences, and its code and price table go
      // to publico.
      Assert.Equal(123, config.GetLong("cliente", 0));
      Assert.Equal("LOJA UM", config.GetString("nomecli", ""));
      Assert.Equal(123, publico.pcliente);
      Assert.Equal("A", publico.tipoprecoc);
    }
  }
}
