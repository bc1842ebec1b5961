/*
 * Checks the product editor opened by a long tap in the catalogue. Prices can be edited only while
 * publico.liberapreco is set, and the cost line appears only after the configuration menu turns
 * the cost option on. The constructor stores one product and writes its group "BEBIDAS" to the
 * "grupocat" preference before any screen starts.
 */
using Android.App;
using Android.Host;
using Android.Preferences;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  public class aEdProdutoTests : Teste
  {
    readonly MeuDB db = new MeuDB();

    public aEdProdutoTests()
    {
      db.IncluirProduto(new Produtos { Produto = 3, Descricao = "SUCO DE UVA", Grupo = "BEBIDAS", Unidade = "UN", Preco1 = 7.9, Preco2 = 7, Custo = 4.2, Disponivel = 12, Imagem = "", Image1 = "" });
      var editar = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();
      editar.PutString("grupocat", "BEBIDAS");
      editar.Apply();
    }

    [Fact]
    public void ComOPrecoLiberadoUmToqueLongoNoCatalogoAlteraOsPrecos()
    {
      // The flag is reset in finally so that a failed assertion does not leave prices unlocked for
      // later tests.
      publico.liberapreco = true;
      try
      {
        Device.Start(typeof(ACatalogo));
        Rodar("longclick bNSel");
        Assert.IsType<aEdProduto>(Device.Current);
        Assert.Contains("tDProd TextView \"SUCO DE UVA\"", Tela);
        Assert.Contains("EdPrdPreco1 EditText \"7,90\"", Tela);

        Rodar("type EdPrdPreco1 8,49", "type EdPrdPreco2 7,99", "click bGravar");
        Assert.IsType<ACatalogo>(Device.Current);
        Produtos p = db.LocalizarUmProduto(3);
        Assert.Equal(8.49, p.Preco1);
        Assert.Equal(7.99, p.Preco2);
        // Saving prices leaves the stock at the seeded 12.
        Assert.Equal(12, p.Disponivel);
      }
      finally { publico.liberapreco = false; }
    }

    [Fact]
    public void SemALiberacaoOsPrecosFicamBloqueados()
    {
      publico.liberapreco = false;
      Device.Start(typeof(ACatalogo));
      Rodar("longclick bNSel");
      Assert.Contains("EdPrdPreco1 EditText \"7,90\" (desabilitado)", Tela);
      Assert.Contains("bGravar Button \"Gravar\" (desabilitado)", Tela);
    }

    [Fact]
    public void ALiberacaoDoCustoMostraOCustoEBloqueadaOEsconde()
    {
      try
      {
        Device.Start(typeof(aConfig));
        // The oLibCusto menu entry toggles: the first pass turns the cost on and the second turns
        // it off. The finally block clears liberacusto in case an assertion stops the test between
        // the two passes.
        Rodar("click tOpcoes", "menu oLibCusto");
        Device.Start(typeof(ACatalogo));
        Rodar("longclick bNSel");
        Assert.Contains("tPrdCusto TextView \"Custo R$ 4,20\"", Tela);

        Device.Start(typeof(aConfig));
        Rodar("click tOpcoes", "menu oLibCusto");
        Device.Start(typeof(ACatalogo));
        Rodar("longclick bNSel");
        Assert.Contains("tDProd TextView \"SUCO DE UVA\"", Tela);
        Assert.DoesNotContain("tPrdCusto", Tela);
      }
      finally { publico.liberacusto = false; }
    }
  }
}
