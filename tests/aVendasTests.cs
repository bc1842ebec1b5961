/*
 * Runs whole sales through the order screen: picking a customer and products, choosing a payment
 * form, saving with a signature, printing to a Bluetooth printer, and reopening or sharing saved
 * orders. The constructor stores the company, two customers with tiers "V" and "A", a plain
 * product, a product with sizes P and M, and one wallet, so every test can reach the same choices.
 * Reabrir writes the order number to the "pedido" preference before starting the screen, which is
 * how a saved order is loaded.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Host;
using Android.Preferences;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  public class aVendasTests : Teste
  {
    readonly MeuDB db = new MeuDB();
    const string Impressora = "00:11:22:33:44:55";

    public aVendasTests()
    {
      db.IncluirEmpresa(new Empresa { Id = 1, Nome = "DALTA COMERCIO LTDA", Fantasia = "DALTA", CEP = "01001000", Logradouro = "RUA A", Numero = "10", Complemento = "", Bairro = "CENTRO", Cidade = "SAO PAULO", UF = "SP", Fones = "1133334444", CNPJ = "11222333000181", Logo = "" });
      IncluirCliente(7, "MARIA DA SILVA", "V", "30/60");
      IncluirCliente(8, "JOSE ATACADISTA", "A", "");
      db.IncluirProduto(new Produtos { Produto = 12, Descricao = "PARAFUSO 6MM", Grupo = "FIXACAO", Unidade = "UN", Preco1 = 0.5, Preco2 = 0.4, Disponivel = 900, Imagem = "", Image1 = "" });
      db.IncluirProduto(new Produtos { Produto = 20, Descricao = "CAMISETA", Grupo = "ROUPAS", Unidade = "UN", Preco1 = 30, Preco2 = 25, Disponivel = 50, Imagem = "", Image1 = "" });
      db.IncluirGrade(new Grade { Id = 1, Produto = 20, Sigla = "P", Descricao = "PEQUENA" });
      db.IncluirGrade(new Grade { Id = 2, Produto = 20, Sigla = "M", Descricao = "MEDIA" });
      db.IncluirCarteira(new Carteiras { Carteira = 3, Descricao = "A PRAZO", Sigla = "PRZ" });
    }

    /// <summary>
    /// Both customers share the same document and address; only the code, name, price tier and
    /// payment term differ.
    /// </summary>
    void IncluirCliente(long codigo, string nome, string preco, string pagtos)
    {
      db.IncluirCliente(new Clientes { Cliente = codigo, Nome = nome, Fantasia = "", CNPJ = "12345678909", IE = "", CEP = 1001000, Logradouro = "RUA B", Numero = "5", Complemento = "", Bairro = "CENTRO", Cidade = "SAO PAULO", UF = "SP", Fone1 = "11999990000", Fone2 = "", EMail = "", Preco = preco, pagtos = pagtos });
    }

    static Android.Content.ISharedPreferences Prefs => PreferenceManager.GetDefaultSharedPreferences(Application.Context);

    static void Reabrir(long pedido)
    {
      Prefs.Edit().PutLong("pedido", pedido).Apply();
      Device.Start(typeof(aVendas));
    }

    [Fact]
    public void PedidoCompletoComParcelasAssinaturaEImpressao()
    {
      // The printer file lists the device as "name;address". The preferences select that printer,
      // turn on signatures and choose 80 mm paper, which later sends the save to the signature
      // screen and sets the receipt width.
      File.WriteAllText(Path.Combine(Dados, "bluetooth.txt"), "Impressora;" + Impressora + "\n");
      Prefs.Edit().PutString("impressora", Impressora).PutBoolean("assinaturas", true).PutBoolean("80mm", true).Apply();
      publico.DispSelecionado = Impressora;

      Device.Start(typeof(MainActivity));
      Rodar("click btnvendas");
      Assert.IsType<aVendas>(Device.Current);
      // With no sales stored, the new order number is 1.
      Assert.Contains("Pedido: 000001", Tela);

      Rodar("click bVenCliente", "type tFiltro MARIA", "click bLoc", "item listCli 0");
      // In the product list CAMISETA is at position 0 and PARAFUSO at position 1, and size
      // position 1 is M. Customer 7 has tier "V", so Preco1 applies: 300 × 0,50 = 150,00 plus 2 ×
      // 30,00 = 60,00 gives 210,00.
      Rodar("click bVenItem", "item listProd 1", "type pcodigo 300", "click btninsatu");
      Rodar("click bVenItem", "item listProd 0", "item lvgrade 1", "type pcodigo 2", "click btninsatu");
      string tela = Tela;
      Assert.Contains("MARIA DA SILVA", tela);
      Assert.Contains("000012 PARAFUSO 6MM", tela);
      Assert.Contains("300 * 0,50 = 150,00", tela);
      Assert.Contains("000020 CAMISETA MEDIA", tela);
      Assert.Contains("2 * 30,00 = 60,00", tela);
      Assert.Contains("Total R$ 210,00", tela);

      // A prazo: the customer's term 30/60 makes two instalments.
      Rodar("click bVenPagto", "click Button01", "item listView1 0", "click Button02", "click Button02");
      Assert.IsType<aVendas>(Device.Current);
      Assert.Contains("(A PRAZO R$ 210,00 - 2 parcelas)", Tela);

      Rodar("click bVenGravar");
      Assert.IsType<aassinatura>(Device.Current);
      // After the signature is saved, the print button writes the receipt to a file named after
      // the printer address, with its colons turned into hyphens.
      Rodar("click gravar", "click bVenImprimir");

      Vendas v = db.LocalizarUmaVenda(1);
      Assert.Equal(7, v.Cliente);
      Assert.Equal(210, v.VlrTotal);
      Assert.Equal("(A PRAZO R$ 210,00 - 2 parcelas)", v.FormaPagto);
      VendasItens camiseta = db.ListarItens(1).Single(i => i.Produto == 20);
      Assert.Equal("M", camiseta.Grade);
      Assert.Equal("MEDIA", camiseta.Compl);
      Assert.NotEqual("", db.LerAssinatura(1).Assinatura);

      string recibo = File.ReadAllText(Path.Combine(Dados, "bt_00-11-22-33-44-55.txt"));
      Assert.Contains("MARIA DA SILVA", recibo);
      Assert.Contains("PARAFUSO 6MM", recibo);
      Assert.Contains("CAMISETA", recibo);
      Assert.Contains("Total Geral:    210,00", recibo);
      // 80 mm paper takes 48 columns.
      Assert.Contains(new string('-', 48) + "\n", recibo);
    }

    [Fact]
    public void ReabrirUmaVendaMostraOsItensEGravarAtualizaComOPrecoDoCliente()
    {
      // The stored order is marked Troca and priced at tier "A" for customer 8: 100 × 0,40 =
      // 40,00.
      db.IncluirVenda(new Vendas { IdVenda = 5, Cliente = 8, VlrMerc = 40, VlrTotal = 40, FormaPagto = "DINHEIRO", Obs = "", uid = "", Troca = true });
      db.IncluirItem(new VendasItens { IdVenda = 5, Produto = 12, Descricao = "PARAFUSO 6MM", Qtde = 100, Unitario = 0.4, Total = 40, Grade = "", Compl = "", unidade = "UN", fator = 1, uid = "" });

      Reabrir(5);
      string tela = Tela;
      Assert.Contains("Pedido: 000005", tela);
      Assert.Contains("JOSE ATACADISTA", tela);
      Assert.Contains("100 * 0,40 = 40,00", tela);
      Assert.Contains("DINHEIRO", tela);

      // Tier "A" takes Preco2 of the camiseta: 25,00.
      Rodar("click bVenItem", "item listProd 0", "item lvgrade 0", "type pcodigo 1", "click btninsatu", "click bVenGravar");
      Assert.Contains("1 * 25,00 = 25,00", Tela);
      Assert.Contains("Total R$ 65,00", Tela);
      Vendas v = db.LocalizarUmaVenda(5);
      Assert.Equal(65, v.VlrTotal);
      // Saving the reopened order clears Troca and updates order 5 rather than adding a new one;
      // 40,00 + 25,00 gives 65,00.
      Assert.False(v.Troca);
      Assert.Single(db.ListarVendas());
    }

    [Fact]
    public void ContratoDaVendaGravadaViraPdfCompartilhado()
    {
      db.IncluirVenda(new Vendas { IdVenda = 3, Cliente = 7, VlrMerc = 60, VlrTotal = 60, FormaPagto = "", Obs = "", uid = "" });
      db.IncluirItem(new VendasItens { IdVenda = 3, Produto = 20, Descricao = "CAMISETA", Qtde = 2, Unitario = 30, Total = 60, Grade = "P", Compl = "PEQUENA", unidade = "UN", fator = 1, uid = "" });

      Reabrir(3);
      Rodar("click bVenContrato");
      // The contract is written to the PDF folder under the data folder as contrato_ plus the
      // order number, then handed to sharing; the size description follows the product name.
      string pdf = Path.Combine(Dados, "PDF", "contrato_3.pdf");
      Assert.Contains("Share: " + pdf, Device.Log.ToString());
      string texto = File.ReadAllText(pdf);
      Assert.Contains("MARIA DA SILVA", texto);
      Assert.Contains("CAMISETA PEQUENA", texto);
    }

    [Fact]
    public void SemTamanhoOuComQuantidadeCanceladaNenhumItemEntra()
    {
      // Order 0 opens a new order, which gets number 1, hence the check on the items of order 1.
      // Backing out of the size list and cancelling the quantity must both add nothing.
      Reabrir(0);
      Rodar("click bVenItem", "item listProd 0", "back");
      Rodar("click bVenItem", "item listProd 1", "click btncanatual");
      Assert.Contains("Total R$ 0,00", Tela);
      Assert.Empty(db.ListarItens(1));
    }
  }
}
