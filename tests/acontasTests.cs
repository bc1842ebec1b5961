/*
 * Drives the receipt of open accounts. The customer's accounts are listed with their open total;
 * one is chosen, an amount may be typed, and a wallet is picked to record the receipt. A receipt
 * updates the account's paid value and status and adds a receipt row, and cancelling it from the
 * receipts screen reverses both. The seed holds two open accounts of 120 and 100 for customer 7,
 * plus wallet 3.
 */
using System;
using System.Linq;
using Android.Host;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  public class acontasTests : Teste
  {
    readonly MeuDB db = new MeuDB();

    public acontasTests()
    {
      db.IncluirCliente(new Clientes { Cliente = 7, Nome = "MARIA DA SILVA", Fantasia = "MERCADINHO", CNPJ = "", IE = "", Preco = "V", pagtos = "" });
      db.IncluirCarteira(new Carteiras { Carteira = 3, Descricao = "DINHEIRO", Sigla = "VIS" });
      db.IncluirConta(new Contas { Id = 501, Cliente = 7, Emissao = new DateTime(2024, 2, 1), Vencto = new DateTime(2024, 3, 1), VlrOriginal = 120, VlrSaldo = 120, Status = "A", carteira = 5 });
      db.IncluirConta(new Contas { Id = 502, Cliente = 7, Emissao = new DateTime(2024, 2, 1), Vencto = new DateTime(2024, 4, 1), VlrOriginal = 100, VlrSaldo = 100, Status = "A", carteira = 5 });
    }

    /// <summary>From the menu: choose the customer, then its open accounts are listed with the total.</summary>
    static void AbrirContasDaCliente()
    {
      Device.Start(typeof(MainActivity));
      Rodar("click btncontas", "click btncliente", "item listCli 0");
      Assert.IsType<acontas>(Device.Current);
    }

    [Fact]
    public void RecebeUmaContaInteiraEOutraEmParteEAmbasAparecemNosRecebimentos()
    {
      AbrirContasDaCliente();
      Assert.Contains("MARIA DA SILVA", Tela);
      Assert.Contains("Total em aberto: R$ 220,00", Tela);

      // The screen shows the balance 120,00. Receiving without typing a value pays it in full, so
      // account 501 leaves the list and 220 − 120 leaves 100 open.
      Rodar("item listContas 0");
      Assert.Contains("120,00", Tela);
      Rodar("click bReceber", "item listView1 0");
      Assert.DoesNotContain("000501", Tela);
      Assert.Contains("Total em aberto: R$ 100,00", Tela);

      // With 501 gone, position 0 is account 502; paying 40 of its 100 keeps it open with 60
      // remaining.
      Rodar("item listContas 0", "type txtValor 40", "click bReceber", "item listView1 0");
      Assert.Contains("000502", Tela);
      Assert.Contains("Total em aberto: R$ 60,00", Tela);

      Contas c1 = db.LocalizarUmaConta(501), c2 = db.LocalizarUmaConta(502);
      Assert.Equal((120.0, "Q"), (c1.VlrPago, c1.Status));
      Assert.Equal((40.0, "A"), (c2.VlrPago, c2.Status));
      var r = db.ListarRecbtos().OrderBy(x => x.id).ToList();
      // Receipts record wallet 3, chosen on screen, not the account's own wallet 5; the mode is Q
      // for full payment and P for partial.
      Assert.Equal(new[] { "501 120 3 Q", "502 40 3 P" }, r.Select(x => x.id + " " + x.valor + " " + x.carteira + " " + x.modo));
      Assert.All(r, x => Assert.Equal(DateTime.Today, x.data.Date));

      Rodar("back", "click btnverrec");
      Assert.IsType<arecebimentos>(Device.Current);
      Assert.Contains("000501", Tela);
      Assert.Contains("000502", Tela);
      Assert.Contains("120,00", Tela);
      Assert.Contains("40,00", Tela);
    }

    [Fact]
    public void CancelarEmRecebimentosReabreAContaComoEstava()
    {
      AbrirContasDaCliente();
      Rodar("item listContas 0", "click bReceber", "item listView1 0", "back", "click btnverrec");
      Rodar("longitem listView1 0", "dialog Sim");

      Contas c = db.LocalizarUmaConta(501);
      // Cancelling restores a paid value of 0 and status A and deletes the receipt, so the account
      // comes back with the full 220,00 open.
      Assert.Equal((0.0, "A"), (c.VlrPago, c.Status));
      Assert.Empty(db.ListarRecbtos());
      Rodar("click btncontas", "click btncliente", "item listCli 0");
      Assert.Contains("000501", Tela);
      Assert.Contains("Total em aberto: R$ 220,00", Tela);
    }

    [Fact]
    public void SemContaEscolhidaOuSemCarteiraNadaEGravado()
    {
      AbrirContasDaCliente();
      Rodar("click bReceber");
      Assert.Contains("Toast: Selecione uma conta.", Device.Log.ToString());
      Assert.IsType<acontas>(Device.Current);

      // Backing out of the wallet list after choosing an account records nothing.
      Rodar("item listContas 0", "click bReceber", "back");
      Assert.IsType<acontas>(Device.Current);
      Assert.Empty(db.ListarRecbtos());
      Assert.Equal(0.0, db.LocalizarUmaConta(501).VlrPago);
    }
  }
}
