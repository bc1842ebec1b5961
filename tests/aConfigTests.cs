/*
 * These tests drive the settings screen. Saving writes the fields to the default shared
 * preferences, and the screen shows them again when reopened. A long press clears the database
 * only after confirmation, and not while an untransmitted sale exists. A menu option empties the
 * error log. Choosing a Bluetooth printer, read from bluetooth.txt, prints a test page at once,
 * and the address is stored only when the settings are saved.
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
  public class aConfigTests : Teste
  {
    readonly MeuDB db = new MeuDB();

    [Fact]
    public void GravaAsConfiguracoesEMostraAsAoVoltar()
    {
      // publico.vendedor is static and shared with other tests, so finally puts it back to 0.
      try
      {
        Device.Start(typeof(aConfig));
        // bGravar saves every field and closes the screen.
        Rodar("type EdServ 127.0.0.1", "type EdDB sellerdb", "type EdPonto 7", "type EdFilial 1", "type EdGrupo 3",
              "check ckCatalogo", "click bGravar");
        Assert.Null(Device.Current);
        var config = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
        Assert.Equal("127.0.0.1", config.GetString("servidor", ""));
        // The seller field is stored as the long value "vendedor" and is also copied to
        // publico.vendedor.
        Assert.Equal(7, config.GetLong("vendedor", 0));
        Assert.True(config.GetBoolean("catalogo", false));
        Assert.Equal(7, publico.vendedor);

        // A new instance of the screen fills its fields from the stored preferences.
        Device.Start(typeof(aConfig));
        Assert.Contains("EdServ EditText \"127.0.0.1\"", Tela);
        Assert.Contains("EdPonto EditText \"7\"", Tela);
        Assert.Contains("EdGrupo EditText \"3\"", Tela);
        Assert.Contains("ckCatalogo CheckBox [x]", Tela);
      }
      finally { publico.vendedor = 0; }
    }

    [Fact]
    public void ToqueLongoLimpaOBancoDepoisDeConfirmar()
    {
      db.IncluirCarteira(new Carteiras { Carteira = 1, Descricao = "DINHEIRO", Sigla = "DI" });
      Device.Start(typeof(aConfig));
      // The long press asks first, and only the "Limpar BD" answer clears the database.
      Rodar("longclick bCleanDB", "dialog Limpar BD");
      Assert.Contains("tErro TextView \"Banco de Dados limpo...\"", Tela);
      Assert.Empty(db.ListarCarteiras());
    }

    [Fact]
    public void NaoLimpaOBancoComVendaNaoTransmitida()
    {
      // An untransmitted sale is enough to block clearing.
      db.IncluirVenda(new Vendas { IdVenda = 1, Cliente = 123, VlrTotal = 10, FormaPagto = "", Obs = "", uid = "u1", Troca = false });
      Device.Start(typeof(aConfig));
      Rodar("longclick bCleanDB");
      Assert.Contains("tErro TextView \"Ainda há vendas não transmitidas para o servidor...\"", Tela);
      // The refusal is shown as text, no confirmation dialog opens, and the sale stays in the
      // database.
      Assert.DoesNotContain("Diálogo", Tela);
      Assert.NotNull(db.LocalizarUmaVenda(1));
    }

    [Fact]
    public void OMenuApagaOLogDeErros()
    {
      publico.gravarelog("teste", "falha", "detalhe");
      Device.Start(typeof(aConfig));
      // The oVerErro option in the options menu empties the error log.
      Rodar("click tOpcoes", "menu oVerErro");
      Assert.Empty(db.ListarLogs(""));
    }

    [Fact]
    public void EscolheAImpressoraBluetoothEGravaOEndereco()
    {
      File.WriteAllLines(Path.Combine(Dados, "bluetooth.txt"), new[] { "MPT-II;00:11:22:33:44:55", "Impressora;AA:BB:CC:DD:EE:FF" });
      Device.Start(typeof(aConfig));
      Rodar("click bBlueSel");
      Assert.IsType<ASelDispositivo>(Device.Current);
      Assert.Contains("Impressora | AA:BB:CC:DD:EE:FF", Tela);

      // Choosing a printer prints the test page at once and returns to the settings screen.
      Rodar("item lvdisp 1");
      Assert.IsType<aConfig>(Device.Current);
      Assert.Contains("IMPRESSAO DE TESTE", File.ReadAllText(Path.Combine(Dados, "bt_AA-BB-CC-DD-EE-FF.txt")));
      Rodar("click bGravar");
      // The address is stored under "impressora" only once the settings are saved.
      Assert.Equal("AA:BB:CC:DD:EE:FF", PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetString("impressora", ""));
    }
  }
}
