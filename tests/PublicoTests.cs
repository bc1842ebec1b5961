/*
 * These tests check the static helpers on publico: check digits for the two document kinds,
 * fixed-width text layout for receipts, document and phone formatting, and a Base64 round trip.
 * Bad input gives an empty string instead of an exception. One test starts the main screen, loads
 * an item into the quantity dialog and confirms it with the quantity left empty.
 */
using System;
using Android.Host;
using Xunit;

namespace DaltaTro.Tests
{
  /// <summary>
  /// The document check digits, the text helpers the receipts are laid out with and the quantity
  /// dialog.
  /// </summary>
  public class PublicoTests : Teste
  {
    [Theory]
    [InlineData("111444777", "11144477735")]     // both digits 11 - remainder
    [InlineData("100000001", "10000000108")]     // first remainder below 2: digit 0
    [InlineData("100000002", "10000000280")]     // second remainder below 2: digit 0
    [InlineData("12345678", "")]                 // too short
    [InlineData("1234A6789", "")]                // not a number
    public void DigitosDoCPF(string numero, string esperado)
    {
      // Too-short or non-numeric input returns an empty string.
      Assert.Equal(esperado, publico.CalcularDigCPF(numero));
    }

    [Theory]
    [InlineData("112223330001", "11222333000181")]  // both digits 11 - remainder
    [InlineData("112223330005", "11222333000505")]  // first remainder below 2: digit 0
    [InlineData("11222333000", "")]                 // too short
    public void DigitosDoCNPJ(string numero, string esperado)
    {
      Assert.Equal(esperado, publico.CalcularDigCNPJ(numero));
    }

    [Fact]
    public void AlinhamentoDoTextoNaLargura()
    {
      // NoCentro pads only on the left, by (12 - 5) / 2 = 3 spaces, and cuts text longer than the
      // width.
      Assert.Equal("   TESTE", publico.NoCentro("TESTE", 12));
      Assert.Equal("TES", publico.NoCentro("TESTE", 3));
      Assert.Equal("TES", publico.AEsquerda("TESTE", 3));
      // ADireita pads on the left and, when the text is too long, keeps its last characters.
      Assert.Equal("  TESTE", publico.ADireita("TESTE", 7));
      Assert.Equal("STE", publico.ADireita("TESTE", 3));
      // LimitaTamanho trims the spaces first and then cuts to the limit.
      Assert.Equal("ABC", publico.LimitaTamanho("  ABCDEF ", 3));
      Assert.Equal("AB", publico.LimitaTamanho(" AB ", 3));
    }

    [Fact]
    public void JustificarQuebraAsLinhasPorPalavra()
    {
      string n = Environment.NewLine;
      // "UM DOIS" is 7 characters and fits in 8. Every line, the last one too, ends with a
      // newline.
      Assert.Equal("UM DOIS" + n + "TRES" + n, publico.Justificar("UM DOIS TRES", 8));
    }

    [Fact]
    public void FormatosDeDocumentoETelefone()
    {
      Assert.Equal("11.222.333/0001-81", publico.FormataCNPJ("11222333000181"));
      // A 10-digit number is padded with a leading zero to 11 digits before it is formatted.
      Assert.Equal("011.444.777-35", publico.FormataCPF("1144477735"));
      Assert.Equal("", publico.FormataCPF("ABC"));
      Assert.Equal("3222-1234", publico.FormataFone("32221234"));
      // Only the first number, before the slash, is formatted. With 11 digits it gets the area
      // code in brackets.
      Assert.Equal("(11)98765-4321", publico.FormataFone("11987654321 / 1132221234"));
      Assert.Equal("", publico.FormataFone("123"));
      Assert.Equal("11222333000181", publico.LimparNumeros("11.222.333/0001-81"));
    }

    [Fact]
    public void QuantidadeVaziaNaoDerrubaODialogo()
    {
      publico.contextoatual = Device.Start(typeof(MainActivity));
      publico.GravarQtdeCarregada(12, "PARAFUSO 6MM");
      // Confirming the dialog with the quantity field empty.
      Rodar("click btninsatu");

      Assert.DoesNotContain("Erro", Device.Log.ToString());
      Assert.Null(publico.dmessage);
      // The quantity read stays 0 and the dialog message is cleared.
      Assert.Equal(0, publico.qtdelida);
    }

    [Fact]
    public void Base64IdaEVolta()
    {
      Assert.Equal("Ação 1", publico.TextoFrom64(publico.TextoTo64("Ação 1")));
      // Text that is not Base64 gives an empty string.
      Assert.Equal("", publico.TextoFrom64("não é base64"));
    }
  }
}
