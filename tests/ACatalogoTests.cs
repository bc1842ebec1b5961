using Android.App;
using Android.Host;
using Android.Preferences;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  public class ACatalogoTests : Teste
  {
    public ACatalogoTests()
    {
      MeuDB db = new MeuDB();
      db.IncluirProduto(new Produtos { Produto = 1, Descricao = "AGUA MINERAL", Grupo = "BEBIDAS", Unidade = "UN", Preco1 = 2.5, Preco2 = 2, Imagem = "", Image1 = "" });
      db.IncluirProduto(new Produtos { Produto = 2, Descricao = "BALA DE MEL", Grupo = "DOCES", Unidade = "UN", Preco1 = 0.1, Preco2 = 0.08, Imagem = "", Image1 = "" });
      db.IncluirProduto(new Produtos { Produto = 3, Descricao = "SUCO DE UVA", Grupo = "BEBIDAS", Unidade = "UN", Preco1 = 7.9, Preco2 = 7, Imagem = "", Image1 = "" });
    }

    [Fact]
    public void GrupoEscolhidoMostraSeusProdutosPesquisaESeleciona()
    {
      Device.Start(typeof(ASelGrupo));
      Assert.Contains("0: BEBIDAS", Tela);
      Assert.Contains("1: DOCES", Tela);

      Rodar("item lGrupo 0");
      Assert.IsType<ACatalogo>(Device.Current);
      Assert.Contains("tDProd TextView \"AGUA MINERAL\"", Tela);
      Assert.Contains("tPProd TextView \"R$ 2,50\"", Tela);
      Rodar("click bNAnt");
      Assert.Contains("tCProd TextView \"000003\"", Tela);
      Rodar("click bNProx");
      Assert.Contains("tCProd TextView \"000001\"", Tela);

      Rodar("click bNUlt", "type txtdad suco", "dialog Pesquisar");
      Assert.Contains("tDProd TextView \"SUCO DE UVA\"", Tela);
      Rodar("click bNAnt");
      Assert.Contains("tDProd TextView \"SUCO DE UVA\"", Tela);
      Rodar("click bNUlt", "type txtdad chocolate", "dialog Pesquisar");
      Assert.Contains("tDProd TextView \"SUCO DE UVA\"", Tela);

      Rodar("click bNSel");
      Assert.Null(Device.Current);
      Assert.Equal(3, PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetLong("produto", 0));
    }
  }
}
