/*
 * Checks the photo screen reached from the configuration menu. It takes a camera picture for the
 * typed product code and stores it in Imagem as Base64 image data.
 */
using System;
using Android.Graphics;
using Android.Host;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  public class capturafotoTests : Teste
  {
    readonly MeuDB db = new MeuDB();

    public capturafotoTests()
    {
      db.IncluirProduto(new Produtos { Produto = 3, Descricao = "SUCO DE UVA", Grupo = "BEBIDAS", Unidade = "UN", Preco1 = 7.9, Preco2 = 7, Imagem = "", Image1 = "" });
    }

    [Fact]
    public void AFotoDaCameraViraAImagemDoProduto()
    {
      Device.Start(typeof(aConfig));
      Rodar("click tOpcoes", "menu oFotos");
      Assert.IsType<capturafoto>(Device.Current);

      Rodar("type EdFotoProd 3", "click bFotografar");
      Assert.Contains("tErro TextView \"Foto gravada...\"", Tela);
      Produtos p = db.LocalizarUmProduto(3);
      byte[] png = Convert.FromBase64String(p.Imagem);
      // The stored text must decode into a bitmap, and saving the photo must leave the price
      // untouched.
      Assert.NotNull(BitmapFactory.DecodeByteArray(png, 0, png.Length));
      Assert.Equal(7.9, p.Preco1);
    }

    [Fact]
    public void ProdutoInexistenteMostraOErro()
    {
      Device.Start(typeof(capturafoto));
      Rodar("type EdFotoProd 99", "click bFotografar");
      // An unknown code shows the error raised by the product lookup.
      Assert.Contains("tErro TextView \"Erro (LocalizarUmProduto)", Tela);
    }
  }
}
