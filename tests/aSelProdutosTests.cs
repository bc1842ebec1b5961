/*
 * Checks the product picker in its two uses. Opened from the main menu it only lists and filters;
 * opened from a sale it returns the tapped product through the "produto" preference. Product 15
 * also gets a barcode, so the filter can be tried by text, by code and by barcode.
 */
using Android.App;
using Android.Host;
using Android.Preferences;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  public class aSelProdutosTests : Teste
  {
    public aSelProdutosTests()
    {
      MeuDB db = new MeuDB();
      db.IncluirProduto(new Produtos { Produto = 12, Descricao = "PARAFUSO 6MM", Grupo = "FIXACAO", Unidade = "UN", Preco1 = 0.5, Preco2 = 0.45, Disponivel = 300, Imagem = "", Image1 = "" });
      db.IncluirProduto(new Produtos { Produto = 15, Descricao = "CIMENTO 50KG", Grupo = "BASICOS", Unidade = "SC", Preco1 = 38.9, Preco2 = 36, Disponivel = 40, Imagem = "", Image1 = "" });
      db.IncluirCBarra(new codigobarras { cbarra = "7891234567895", produto = 15 });
    }

    /// <summary>
    /// Reads the chosen product back; -1 means the key was never written.
    /// </summary>
    static long Produto => PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetLong("produto", -1);

    [Fact]
    public void MenuListaEFiltraPorTextoCodigoEBarrasSemEscolherNoModoE()
    {
      Device.Start(typeof(MainActivity));
      Rodar("click btnprodutos");
      Assert.IsType<aSelProdutos>(Device.Current);
      Assert.Contains("PARAFUSO 6MM", Tela);
      Assert.Contains("CIMENTO 50KG", Tela);

      Rodar("type tFiltro cimento", "click bLoc");
      Assert.Contains("CIMENTO 50KG", Tela);
      Assert.DoesNotContain("PARAFUSO", Tela);

      // The barcode of product 15 also contains "12", yet only product 12 remains, so a code is
      // not matched against barcode fragments.
      Rodar("type tFiltro 12", "click bLoc");
      Assert.Contains("PARAFUSO 6MM", Tela);
      Assert.DoesNotContain("CIMENTO", Tela);

      Rodar("type tFiltro 7891234567895", "click bLoc");
      Assert.Contains("CIMENTO 50KG", Tela);
      Assert.DoesNotContain("PARAFUSO", Tela);

      Rodar("item listProd 0");
      Assert.IsType<aSelProdutos>(Device.Current);
      // In this mode a tap leaves the preference at 0 and stays on the picker.
      Assert.Equal(0, Produto);
    }

    [Fact]
    public void NaVendaUmToqueEscolheOProdutoEVoltaAVenda()
    {
      Device.Start(typeof(MainActivity));
      Rodar("click btnvendas", "click bVenItem");
      Assert.IsType<aSelProdutos>(Device.Current);
      Assert.Equal("V", publico.modoconsulta);

      // Position 0 holds product 15 and position 1 holds product 12, so the list is not in code
      // order.
      Rodar("item listProd 1");
      Assert.IsType<aVendas>(Device.Current);
      Assert.Equal(12, Produto);
    }

    [Fact]
    public void UmToqueLongoAbreOEditorDoProduto()
    {
      Device.Start(typeof(MainActivity));
      Rodar("click btnprodutos", "longitem listProd 0");
      Assert.IsType<aEdProduto>(Device.Current);
      Assert.Equal(15, Produto);
    }
  }
}
