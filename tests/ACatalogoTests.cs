/*
 * These tests drive the product catalogue through the test host's console commands, over products
 * 1 and 3 in group BEBIDAS and product 2 in DOCES. xUnit builds a new instance for each test, so
 * the constructor seeds these products before every one. Each test starts at the group list,
 * ASelGrupo, and picks a group by its row index. It then checks the catalogue screen's text, the
 * current activity and the product code left in the default shared preferences.
 */
using System;
using System.IO;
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

      // Row 0 is BEBIDAS, so the catalogue opens on product 1, and its Preco1 of 2.5 is shown as
      // R$ 2,50 with a decimal comma.
      Rodar("item lGrupo 0");
      Assert.IsType<ACatalogo>(Device.Current);
      Assert.Contains("tDProd TextView \"AGUA MINERAL\"", Tela);
      Assert.Contains("tPProd TextView \"R$ 2,50\"", Tela);
      // BEBIDAS holds products 1 and 3, so going back from the first shows code 000003 and going
      // forward returns to 000001. Codes are padded to six digits.
      Rodar("click bNAnt");
      Assert.Contains("tCProd TextView \"000003\"", Tela);
      Rodar("click bNProx");
      Assert.Contains("tCProd TextView \"000001\"", Tela);

      // A search for suco, confirmed with the dialog's Pesquisar button, lands on SUCO DE UVA, and
      // bNAnt then stays on it. A search that matches nothing leaves that product on screen.
      Rodar("click bNUlt", "type txtdad suco", "dialog Pesquisar");
      Assert.Contains("tDProd TextView \"SUCO DE UVA\"", Tela);
      Rodar("click bNAnt");
      Assert.Contains("tDProd TextView \"SUCO DE UVA\"", Tela);
      Rodar("click bNUlt", "type txtdad chocolate", "dialog Pesquisar");
      Assert.Contains("tDProd TextView \"SUCO DE UVA\"", Tela);

      // Choosing closes the catalogue, leaving no current activity, and stores code 3 under
      // produto.
      Rodar("click bNSel");
      Assert.Null(Device.Current);
      Assert.Equal(3, PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetLong("produto", 0));
    }

    [Fact]
    public void GrupoSemProdutoNaTelaSaiSemEscolher()
    {
      // The group list shows "LIMPEZA " as it is stored, while the catalogue looks for "LIMPEZA".
      new MeuDB().IncluirProduto(new Produtos { Produto = 4, Descricao = "DETERGENTE", Grupo = "LIMPEZA ", Unidade = "UN", Preco1 = 3, Preco2 = 2, Imagem = "", Image1 = "" });
      Device.Start(typeof(ASelGrupo));
      // Row 2 is the group stored with a trailing space, listed after BEBIDAS and DOCES. The
      // catalogue finds no product for it, so the description is empty.
      Rodar("item lGrupo 2");
      Assert.Contains("tDProd TextView \"\"", Tela);

      // With no product loaded, a long click must log no Erro. Choosing still closes the screen
      // and writes 0 under produto, and the read default of -1 shows that the value was written.
      Rodar("longclick bNSel");
      Assert.DoesNotContain("Erro", Device.Log.ToString());
      Rodar("click bNSel");
      Assert.Null(Device.Current);
      Assert.Equal(0, PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetLong("produto", -1));
    }

    [Fact]
    public void FotoDaLarguraDaTelaFicaNaTela()
    {
      // The PNG is written to the stream before the bitmap is disposed, and its base64 goes into
      // Imagem of product 5 in DOCES.
      var png = new MemoryStream();
      using (var b = new System.Drawing.Bitmap(720, 360))
        b.Save(png, System.Drawing.Imaging.ImageFormat.Png);
      new MeuDB().IncluirProduto(new Produtos { Produto = 5, Descricao = "PIRULITO", Grupo = "DOCES", Unidade = "UN", Preco1 = 0.5, Preco2 = 0.4, Imagem = Convert.ToBase64String(png.ToArray()), Image1 = "" });
      Device.Start(typeof(ASelGrupo));
      // DOCES holds products 2 and 5, so one step forward from the first shows product 5, whose
      // picture keeps its full 720x360 size.
      Rodar("item lGrupo 1", "click bNProx");
      Assert.Contains("tIProd ImageView (imagem 720x360)", Tela);
    }
  }
}
