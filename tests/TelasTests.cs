/*
 * These tests start the app's screens through Device from Android.Host. They send taps, typing and
 * list choices with Rodar and read the rendered text from Tela. The constructor stores one client
 * and two wallets in the local database for every test. Each screen gets its input from static
 * fields on publico or from shared preferences set before Device.Start. It hands its result back
 * the same way, and the tests read that result after the screen has closed, when Device.Current is
 * null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Host;
using Android.Preferences;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  /// <summary>The screens of the first commit, each driven as the seller uses it.</summary>
  public class TelasTests : Teste
  {
    readonly MeuDB db = new MeuDB();

    /// <summary>
    /// Wallet 1 is listed first and wallet 2 second, so list items 0 and 1 pick cash and credit
    /// respectively.
    /// </summary>
    public TelasTests()
    {
      db.IncluirCliente(new Clientes { Cliente = 7, Nome = "MARIA DA SILVA", Fantasia = "MERCADINHO", CNPJ = "", IE = "", Preco = "V", pagtos = "" });
      db.IncluirCarteira(new Carteiras { Carteira = 1, Descricao = "DINHEIRO", Sigla = "VIS" });
      db.IncluirCarteira(new Carteiras { Carteira = 2, Descricao = "A PRAZO", Sigla = "PRZ" });
    }

    /// <summary>What the sale screen sets before it opens the payments of its sale.</summary>
    void AbrirPagamentos(double valor)
    {
      // The payments screen reads these statics when it starts, so they must be set before
      // Device.Start.
      publico.venda = 1;
      publico.vvalor = valor;
      publico.cliselecionado = 7;
      Device.Start(typeof(apagamentos));
    }

    [Fact]
    public void Recebimentos_ListaECancelaUmAteNaoSobrarNenhum()
    {
      // Account 501 is fully paid, with status Q; account 502 is partly paid, with status A.
      db.IncluirConta(new Contas { Id = 501, Cliente = 7, VlrOriginal = 120, VlrSaldo = 120, VlrPago = 120, Status = "Q" });
      db.IncluirConta(new Contas { Id = 502, Cliente = 7, VlrOriginal = 100, VlrSaldo = 100, VlrPago = 40, Status = "A" });
      db.IncluirRecbto(new Recebimentos { id = 501, data = new DateTime(2024, 3, 1), valor = 120, carteira = 1, modo = "Q", uid = "u1" });
      db.IncluirRecbto(new Recebimentos { id = 502, data = new DateTime(2024, 3, 2), valor = 40, carteira = 1, modo = "P", uid = "u2" });

      Device.Start(typeof(MainActivity));
      Rodar("click btnverrec");
      // A row shows the id padded to six digits, the client, the date as dd/MM/yyyy and the amount
      // with a decimal comma.
      Assert.Contains("0: 000501 | MARIA DA SILVA | 01/03/2024 | 120,00", Tela);
      Assert.Contains("1: 000502 | MARIA DA SILVA | 02/03/2024 | 40,00", Tela);

      // A long press on the row asks for confirmation, and "Sim" cancels the receipt.
      Rodar("longitem listView1 0", "dialog Sim");
      // Cancelling takes the amount off the account, reopens it with status A and deletes the
      // receipt row.
      Assert.Equal((0.0, "A"), (db.LocalizarUmaConta(501).VlrPago, db.LocalizarUmaConta(501).Status));
      Assert.Equal(new[] { "u2" }, db.ListarRecbtos().Select(r => r.uid));
      Assert.DoesNotContain("000501", Tela);

      // Cancelling the last one leaves nothing to show, so the screen closes back to the menu.
      Rodar("longitem listView1 0", "dialog Sim");
      Assert.Equal(0.0, db.LocalizarUmaConta(502).VlrPago);
      Assert.IsType<MainActivity>(Device.Current);
    }

    [Fact]
    public void Pagamentos_CarteiraEscolhidaGravaOPagamentoEOResumo()
    {
      AbrirPagamentos(100);
      // The amount field starts at the full value of the sale.
      Assert.Contains("blocoedit EditText \"100,00\"", Tela);

      Rodar("type blocoedit 60", "click Button01");
      Assert.IsType<aselcarteira>(Device.Current);
      // Choosing the first wallet stores a payment of 60 on wallet 1 with no installments and goes
      // back to the payments screen.
      Rodar("item listView1 0");

      Pagamentos p = db.ListarPagamentos(1).Single();
      Assert.Equal((1L, 60.0, ""), (p.carteira, p.valor, p.parcelas));
      Assert.Contains("0: 60,00 | DINHEIRO", Tela);
      // The field now offers what remains: 100 - 60 = 40,00.
      Assert.Contains("blocoedit EditText \"40,00\"", Tela);

      Rodar("click Button02");
      // Closing the screen writes the payment summary to publico.vpagtos.
      Assert.Equal("(DINHEIRO R$ 60,00)", publico.vpagtos);
      Assert.Null(Device.Current);
    }

    [Fact]
    public void Pagamentos_PrazoDeUmaParcelaVenceNaDataEscolhida()
    {
      // With umaparcela set and pedirvencto on, the credit wallet opens the date picker instead of
      // the installment screen.
      var ed = PreferenceManager.GetDefaultSharedPreferences(null).Edit();
      ed.PutBoolean("umaparcela", true);
      ed.Apply();
      publico.pedirvencto = true;
      AbrirPagamentos(100);

      Rodar("click Button01", "item listView1 1");
      Assert.IsType<apegadata>(Device.Current);
      Rodar("type datePicker1 2030-05-10", "click Button01");

      // The single installment is stored as XML text, with the date as dd/MM/yyyy and the amount
      // with a decimal comma.
      Assert.Equal("<parcelas><par><vencto>10/05/2030</vencto><valor>100,00</valor><obs></obs></par></parcelas>",
                   db.ListarPagamentos(1).Single().parcelas);
      Rodar("click Button02");
      Assert.Equal("(A PRAZO R$ 100,00 - 1 parcelas)", publico.vpagtos);
    }

    [Fact]
    public void Data_EscolhidaNumAparelhoComMesPrimeiroVemCerta()
    {
      // The culture is switched to month-first so the test checks that the picked date does not
      // depend on the current culture. It is restored in finally so later tests are not affected.
      var cultura = CultureInfo.CurrentCulture;
      CultureInfo.CurrentCulture = new CultureInfo("en-US");
      try
      {
        Device.Start(typeof(apegadata));
        Rodar("type datePicker1 2030-05-10", "click Button01");
      }
      finally
      {
        CultureInfo.CurrentCulture = cultura;
      }
      Assert.Equal((true, new DateTime(2030, 5, 10)), (publico.selok, publico.datasel));
    }

    [Fact]
    public void Parcelamento_DivideOValorEOPagamentoLevaAsParcelas()
    {
      AbrirPagamentos(100);
      // Without the one-installment setting, the credit wallet opens the installment screen.
      Rodar("click Button01", "item listView1 1");
      Assert.IsType<aparcelamento>(Device.Current);
      Assert.Contains("textView3 TextView \"100,00\"", Tela);

      // Three installments, 30 days apart, with 0 as the fixed day.
      Rodar("type blocoedit 3", "type blocoedit2 30", "type blocoedit3 0", "click Button01");
      DateTime d = DateTime.Today;
      // 100 / 3 is 33.33 with one cent left over, and the first installment takes it: 33.34 +
      // 33.33 + 33.33 = 100.00.
      Assert.Contains("0: " + d.AddDays(30).ToString("dd/MM/yyyy") + " | 33,34", Tela);
      Assert.Contains("1: " + d.AddDays(60).ToString("dd/MM/yyyy") + " | 33,33", Tela);
      Assert.Contains("2: " + d.AddDays(90).ToString("dd/MM/yyyy") + " | 33,33", Tela);

      Rodar("click Button02");
      // Button02 returns to the payments screen, which stores one payment of the full 100 on
      // wallet 2 with the installments inside.
      Assert.IsType<apagamentos>(Device.Current);
      Pagamentos p = db.ListarPagamentos(1).Single();
      Assert.Equal((2L, 100.0), (p.carteira, p.valor));
      Assert.Contains("<par><vencto>" + d.AddDays(90).ToString("dd/MM/yyyy") + "</vencto><valor>33,33</valor>", p.parcelas);
      Rodar("click Button02");
      Assert.Equal("(A PRAZO R$ 100,00 - 3 parcelas)", publico.vpagtos);
    }

    [Fact]
    public void Parcelamento_DiaFixoQueOMesNaoTemCaiNoUltimoDia()
    {
      AbrirPagamentos(120);
      Rodar("click Button01", "item listView1 1");
      // A fixed day of 31 across twelve months: months with fewer days fall on their last day,
      // such as 30 or 28.
      Rodar("type blocoedit 12", "type blocoedit2 30", "type blocoedit3 31", "click Button01");

      var plano = db.ListarParcelas();
      Assert.Equal(12, plano.Count);
      Assert.All(plano, p => Assert.Equal(DateTime.DaysInMonth(p.vencto.Year, p.vencto.Month), p.vencto.Day));
    }

    [Fact]
    public void Grade_DevolveOTamanhoEscolhido()
    {
      db.IncluirGrade(new Grade { Id = 1, Produto = 5, Sigla = "P", Descricao = "PEQUENO" });
      db.IncluirGrade(new Grade { Id = 2, Produto = 5, Sigla = "M", Descricao = "MEDIO" });
      db.IncluirGrade(new Grade { Id = 3, Produto = 6, Sigla = "G", Descricao = "GRANDE" });
      var config = PreferenceManager.GetDefaultSharedPreferences(null);
      // The product preference decides whose sizes are listed, so product 6's size is left out.
      config.Edit().PutLong("produto", 5).Apply();

      Device.Start(typeof(ASelGrade));
      Assert.Contains("0: P | PEQUENO", Tela);
      Assert.Contains("1: M | MEDIO", Tela);
      Assert.DoesNotContain("GRANDE", Tela);

      Rodar("item lvgrade 1");
      // The chosen size comes back through the gsigla and gdesc preferences, and the screen
      // closes.
      Assert.Equal(("M", "MEDIO"), (config.GetString("gsigla", null), config.GetString("gdesc", null)));
      Assert.Null(Device.Current);
    }

    [Fact]
    public void Assinatura_GuardaAImagemEmPng()
    {
      Device.Start(typeof(aassinatura));
      Activity tela = Device.Current;
      string naEspera = null;
      // A second after the save starts, the value is read on the UI thread while the save is still
      // waiting.
      Task.Run(() => { Thread.Sleep(1000); tela.RunOnUiThread(() => naEspera = publico.b64assinado); });
      Rodar("click gravar");

      // The screen ran other work while the save waited, before the signature was stored.
      Assert.Equal("", naEspera);
      byte[] png = Convert.FromBase64String(publico.b64assinado);
      // A stored PNG starts with these signature bytes.
      Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
      Assert.Null(Device.Current);
    }

    [Fact]
    public void Splash_ApareceEnquantoEsperaEFechaQuandoPedido()
    {
      // The splash screen stays open until fecharsplash is true.
      publico.fecharsplash = false;
      string naEspera = null;
      // At half a second the task records the splash screen's text, and at one second it asks the
      // splash to close.
      Task.Run(() =>
      {
        Thread.Sleep(500);
        Device.Current.RunOnUiThread(() => naEspera = Tela);
        Thread.Sleep(500);
        publico.fecharsplash = true;
      });
      Device.Start(typeof(splash));

      // The assertions run after Device.Start returns, by which time the task has recorded the
      // text and closed the splash.
      Assert.Contains("TextView \"Carregando...\"", naEspera);
      Assert.Null(Device.Current);
    }

    [Fact]
    public void Impressora_EscolhidaImprimeAPaginaDeTeste()
    {
      // Each line lists a paired device as name;address.
      File.WriteAllText(Path.Combine(Dados, "bluetooth.txt"), "OUTRA;11:22:33:44:55:66\nIMPRESSORA;AA:BB:CC:DD:EE:FF\n");
      Device.Start(typeof(aConfig));
      Rodar("click bBlueSel");
      Assert.Contains("1: IMPRESSORA | AA:BB:CC:DD:EE:FF", Tela);

      Rodar("item lvdisp 1");
      Assert.Equal("AA:BB:CC:DD:EE:FF", publico.DispSelecionado);
      // The test page goes to a file named after the chosen address, with colons turned into
      // dashes.
      string impresso = File.ReadAllText(Path.Combine(Dados, "bt_AA-BB-CC-DD-EE-FF.txt"));
      // The page starts with a 32-character ruler, followed by the title centred in 32 characters.
      Assert.Contains("---------|---------|---------|--" + Environment.NewLine + "       IMPRESSAO DE TESTE       ", impresso);
      // Only the chosen device gets printed to.
      Assert.False(File.Exists(Path.Combine(Dados, "bt_11-22-33-44-55-66.txt")));
      Assert.IsType<aConfig>(Device.Current);
    }

    [Fact]
    public void Conferencia_SaldoDescontaOVendidoEMostraUnidadeAlternativa()
    {
      db.IncluirProduto(new Produtos { Produto = 5, Descricao = "ARROZ", Disponivel = 10 });
      db.IncluirProduto(new Produtos { Produto = 6, Descricao = "FEIJAO", Disponivel = 3.5 });
      db.IncluirAlternativa(new ualternativa { produto = 6, sigla = "CX", fator = 0.5 });
      db.IncluirVenda(new Vendas { IdVenda = 1, Cliente = 7, FormaPagto = "", Obs = "", uid = "v1" });
      db.IncluirItem(new VendasItens { IdVenda = 1, Produto = 5, Qtde = 3, fator = 1 });
      // "S" makes the screen show the current balance.
      publico.tipoc = "S";

      Device.Start(typeof(aconferencia));
      Assert.Contains("tTitConf TextView \"CONFERIR SALDO ATUAL.\"", Tela);
      // 10 in stock less the 3 sold is 7, printed with three decimals.
      Assert.Contains("0: 005 - ARROZ | 7,000", Tela);
      // The product that has an alternative unit is shown in two parts, "3 / 1", instead of one
      // decimal number.
      Assert.Contains("1: 006 - FEIJAO | 3 / 1", Tela);
    }
  }
}
