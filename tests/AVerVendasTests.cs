/*
 * This test seeds one client and two of its sales, opens the sales list from the main screen,
 * checks how a sale is shown there and checks that tapping it reopens it. Sale 2 carries one item
 * of 300 units at 0.5 each, which matches its total of 150.
 */
using System;
using Android.App;
using Android.Host;
using Android.Preferences;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  public class AVerVendasTests : Teste
  {
    [Fact]
    public void MenuListaAsVendasEUmToqueReabreAVenda()
    {
      MeuDB db = new MeuDB();
      db.IncluirCliente(new Clientes { Cliente = 7, Nome = "MARIA DA SILVA", Fantasia = "", CNPJ = "", IE = "", Preco = "V", pagtos = "" });
      db.IncluirVenda(new Vendas { IdVenda = 1, Data = new DateTime(2024, 3, 5), Cliente = 7, VlrMerc = 80, VlrTotal = 80, FormaPagto = "", Obs = "", uid = "" });
      db.IncluirVenda(new Vendas { IdVenda = 2, Data = new DateTime(2024, 3, 6), Cliente = 7, VlrMerc = 150, VlrTotal = 150, FormaPagto = "", Obs = "", uid = "" });
      db.IncluirItem(new VendasItens { IdItem = 1, IdVenda = 2, Produto = 12, Descricao = "PARAFUSO 6MM", Qtde = 300, Unitario = 0.5, Total = 150, Grade = "", Compl = "", unidade = "UN", fator = 1, uid = "" });

      Device.Start(typeof(MainActivity));
      Rodar("click btnverven");
      Assert.IsType<AVerVendas>(Device.Current);
      string tela = Tela;
      // The sale code is padded to six digits, the client is shown as code and name, the date as
      // dd/MM/yyyy and the total with a decimal comma.
      Assert.Contains("000002", tela);
      Assert.Contains("000007 - MARIA DA SILVA", tela);
      Assert.Contains("06/03/2024", tela);
      Assert.Contains("150,00", tela);
      // Sale 2, the newer one with the higher number, must be listed above sale 1.
      Assert.True(tela.IndexOf("000002") < tela.IndexOf("000001"));

      // Row 0 is therefore sale 2. Tapping it stores 2 under pedido and opens aVendas.
      Rodar("item listVendas 0");
      Assert.Equal(2, PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetLong("pedido", -1));
      Assert.IsType<aVendas>(Device.Current);
    }
  }
}
