/*
 * Tests the SQL console opened from the configuration menu. It runs a typed statement and shows
 * "OK", the single value returned, or the error.
 */
using Android.Host;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  public class asqlTests : Teste
  {
    [Fact]
    public void OMenuDaConfiguracaoAbreOConsoleQueExecutaComandosEConsultas()
    {
      Device.Start(typeof(aConfig));
      Rodar("click tOpcoes", "menu oExecSql");
      Assert.IsType<asql>(Device.Current);

      Rodar("type EdSql INSERT INTO Carteiras (Carteira, Descricao, Sigla) VALUES (7, 'PIX', 'PX')", "click bExecSql");
      Assert.Contains("tResSql TextView \"OK\"", Tela);
      Assert.Equal("PIX", new MeuDB().LocalizarUmaCarteira(7).Descricao);

      // A lowercase select still returns its value, so the statement kind does not depend on
      // letter case.
      Rodar("type EdSql select Descricao from Carteiras where Carteira = 7", "click bExecSql");
      Assert.Contains("tResSql TextView \"PIX\"", Tela);
    }

    [Fact]
    public void SqlInvalidoMostraOErro()
    {
      Device.Start(typeof(asql));
      Rodar("type EdSql DELETE FROM NaoExiste", "click bExecSql");
      // The error prefix names the path taken: ExecutarCMD for the DELETE and RetornarString for
      // the SELECT.
      Assert.Contains("tResSql TextView \"Erro (ExecutarCMD): no such table: NaoExiste\"", Tela);

      Rodar("type EdSql SELECT Nome FROM NaoExiste", "click bExecSql");
      Assert.Contains("tResSql TextView \"Erro (RetornarString): no such table: NaoExiste\"", Tela);
    }
  }
}
