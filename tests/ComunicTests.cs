/*
 * Drives the data-exchange screen end to end against a back-office server process and its MariaDB
 * schema sellerdb. Each test checks both what lands on the server and what the device's local
 * database holds afterwards. The constructor empties the server tables and rewrites the shared
 * preferences, so no test sees another test's rows or settings. Most tests open the screen from
 * the menu, so the server check and the settings load run first. They then click buttons through
 * Rodar and read the outcome from txtErro or the Toast log. When the screen is opened on its own,
 * the API check fails and every job talks to MariaDB directly.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.App;
using Android.Host;
using Android.Preferences;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  /// <summary>
  /// The data exchange screen against the back-office server stand-in (stubs/Servidor on port 63313)
  /// and its MariaDB database sellerdb, both started by the test command.
  /// </summary>
  public class ComunicTests : Teste
  {
    /// <summary>
    /// Host under the .invalid top-level domain, which never resolves, so any test pointed at it
    /// gets an unreachable server without waiting on a real network.
    /// </summary>
    const string Desligado = "servidor-desligado.invalid";
    /// <summary>
    /// The device's local database: the helpers below seed it and the assertions read it back.
    /// </summary>
    readonly MeuDB db = new MeuDB();

    public ComunicTests()
    {
      // Empties every server table the jobs read or write, so numbering such as the next client
      // code or budget number starts from the rows each test inserts; the aux_x tables receive the
      // backup.
      ServidorBD.Limpar("filiais", "controlenfe", "conf_gerais", "carteiras", "contas", "fp", "clientes", "clientesporvendedor",
        "clientescc", "gruposprodutos", "paraapp", "produtos", "prod_ualt", "codbarras", "grade", "prod_imagem", "estoques",
        "movtoprodutos", "carregamento", "carregamento_saldo", "carregamento_recebidos", "orcamentos", "orcamentositens",
        "vendas", "vendasitens", "areceber", "recebimentos", "movtocaixa", "empenho", "empenhoitens",
        "aux_xclie", "aux_xctas", "aux_xlogs", "aux_xvendas", "aux_xitens", "aux_xpagtos");
      // Default for every test: server on loopback, and sales exported as budgets (orcamentos).
      // Tests that need orders call Configurar again with pedidos true.
      Configurar("127.0.0.1", pedidos: false);
    }

    /// <summary>The preferences the settings screen writes: seller 7 of branch 1.</summary>
    static void Configurar(string servidor, bool pedidos)
    {
      // Writes the whole set of keys every time, so a key changed by an earlier test can't leak
      // into the next one; the remote address always points at the unreachable host.
      var e = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();
      e.PutString("servidor", servidor);
      e.PutString("servremoto", Desligado);
      e.PutString("user", "vendedor");
      e.PutString("senha", "vendedor");
      e.PutString("esquema", "sellerdb");
      e.PutLong("porta", 3306);
      e.PutLong("vendedor", 7);
      e.PutLong("rota", 0);
      e.PutLong("filial", 1);
      e.PutLong("grupo", 0);
      // sovendedor true limits client and account imports to the clients linked to seller 7 in
      // clientesporvendedor; with false, the route in rota picks them instead.
      e.PutBoolean("prodzero", true);
      e.PutBoolean("sovendedor", true);
      // Chooses the export path: false sends sales to orcamentos, true sends them to vendas, with
      // stock, receivables and cash entries, as the tests below expect.
      e.PutBoolean("exppedidos", pedidos);
      e.PutBoolean("naofinanceiro", false);
      e.PutBoolean("acesso", false);
      e.PutInt("espera", 30);
      e.Apply();
    }

    /// <summary>From the menu, as the seller does: the menu checks the server and reads the settings.</summary>
    static void AbrirComunic()
    {
      // Going through MainActivity matters: the menu checks the server and loads the address into
      // serv.servidor. Opening aComunic directly skips that (see AbrirSemApi).
      Device.Start(typeof(MainActivity));
      Rodar("click btncomunic");
      Assert.IsType<aComunic>(Device.Current);
    }

    /// <summary>
    /// Every job on the screen writes its outcome into this text view, so most tests assert on its
    /// text rather than on toasts.
    /// </summary>
    static string Erro => Device.Current.FindViewById<Android.Widget.TextView>(Resource.Id.txtErro).Text;

    void ClienteLocal(long codigo, string nome, bool novo = false, bool atual = false)
    {
      // Address fields are fixed. Novo marks a client created on the device and Atual one edited
      // there: these are the two flags the client export picks up.
      db.IncluirCliente(new Clientes { Cliente = codigo, Nome = nome, Fantasia = nome, CNPJ = "", IE = "", Logradouro = "RUA A", Numero = "1",
        Complemento = "", Bairro = "CENTRO", Cidade = "SAO PAULO", UF = "SP", Fone1 = "", Fone2 = "", EMail = "", Preco = "V", pagtos = "", Novo = novo, Atual = atual });
    }

    void VendaLocal(long id, long cliente, double qtde, double unitario)
    {
      // Amounts are derived from quantity and unit price, e.g. 1000 × 2.5 gives 2500 for both
      // VlrMerc and VlrTotal; every sale has one item of product 10.
      db.IncluirVenda(new Vendas { IdVenda = id, Data = DateTime.Today, Cliente = cliente, VlrMerc = qtde * unitario, VlrTotal = qtde * unitario, FormaPagto = "DINHEIRO", Obs = "ENTREGAR CEDO" });
      db.IncluirItem(new VendasItens { IdVenda = id, Produto = 10, Descricao = "AGUA 500ML", Qtde = qtde, Unitario = unitario, Total = qtde * unitario, Grade = "", Compl = "", unidade = "UN", fator = 1 });
    }

    /// <summary>
    /// Same code and description as product 10 in ProdutoNoServidor, so local sales and server rows
    /// refer to the same product.
    /// </summary>
    void ProdutoLocal() =>
      db.IncluirProduto(new Produtos { Produto = 10, Descricao = "AGUA 500ML", Grupo = "BEBIDAS", Unidade = "UN", Preco1 = 2.5, Custo = 1.1, Imagem = "", Image1 = "", ncm = "" });

    static void ProdutoNoServidor(long codigo, string descricao, int grupo, decimal estoque, int filial = 0, int inativo = 0) =>
      ServidorBD.Executar("INSERT INTO produtos (CodProduto, DescricaoCurta, CodGrupo, UnidadeVenda, PrecoBaseVenda, PrecoAtacado, PrecoCusto, Estoque, NCM, Filial, Inativo) VALUES (@p0, @p1, @p2, 'UN', 2.5, 2.0, 1.1, @p3, '22011000', @p4, @p5)",
        codigo, descricao, grupo, estoque, filial, inativo);

    // ------------------------------------------------------------------ server check

    [Fact]
    public void AoAbrirVerificaOServidorEOBotaoTrocaEntreOEnderecoLocalEORemoto()
    {
      // Starting the menu already sets apiready with the local address; entering the screen checks
      // again and must keep it set.
      Device.Start(typeof(MainActivity));
      Assert.True(publico.apiready);
      Rodar("click btncomunic");
      Assert.True(publico.apiready);
      Assert.DoesNotContain("Servidor inacessível", Tela);
      Assert.Contains("btnAltServ Button \"Servidor Local\"", Tela);

      // Toggling to the remote address hits the unreachable host, so the API goes down and the
      // choice is saved as acesso true.
      Rodar("click btnAltServ");
      Assert.Contains("btnAltServ Button \"Servidor Remoto\"", Tela);
      Assert.Equal("ATENÇÃO: Servidor inacessível...", Erro);
      Assert.False(publico.apiready);
      Assert.True(PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetBoolean("acesso", false));

      // Back on the menu, the version line and serv.servidor show that the remote address stays in
      // effect after leaving the screen.
      Rodar("back");
      Assert.Contains("Versão " + publico.versao + " - Remoto", Tela);
      Assert.Equal(Desligado, serv.servidor);

      // Toggling again returns to the local server, clears the error and stores acesso false; the
      // true default in GetBoolean proves the key was actually written.
      Rodar("click btncomunic", "click btnAltServ");
      Assert.Contains("btnAltServ Button \"Servidor Local\"", Tela);
      Assert.Equal("", Erro);
      Assert.True(publico.apiready);
      Assert.False(PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetBoolean("acesso", true));
    }

    [Fact]
    public void ComOServidorFora_AvisaAoAbrirEAImportacaoFalhaMantendoOsProdutosDoAparelho()
    {
      // The whole test runs against the unreachable server, so apiready is already false on the
      // menu.
      Configurar(Desligado, pedidos: false);
      ProdutoLocal();

      Device.Start(typeof(MainActivity));
      Assert.False(publico.apiready);
      Rodar("click btncomunic");
      Assert.Equal("ATENÇÃO: Servidor inacessível...", Erro);

      // The import fails with its own error prefix and must leave the products already on the
      // device in place.
      Rodar("click btnImpPrd");
      Assert.StartsWith("Importar Produtos: ", Erro);
      Assert.NotNull(db.LocalizarUmProduto(10));
    }

    [Fact]
    public void QuandoOServidorNaoAbreOBancoDoEsquemaMostraAMensagemDeleEFicaSemApi()
    {
      // Only the schema name is wrong, so the server does answer; the database's message is shown
      // as a toast and the screen then falls back to the unreachable state.
      PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutString("esquema", "esquema_inexistente").Apply();

      AbrirComunic();

      Assert.Matches("Toast: .*Unknown database 'esquema_inexistente'", Device.Log.ToString());
      Assert.Equal("ATENÇÃO: Servidor inacessível...", Erro);
      Assert.False(publico.apiready);
    }

    // ------------------------------------------------------------------ imports

    [Fact]
    public void ImportaClientesComPrazosEObras()
    {
      // Payment term 30/60 with Id 1. The import is expected to attach it to client 101 only and
      // to leave client 102 with an empty pagtos.
      ServidorBD.Executar("INSERT INTO fp (Id, Venctos) VALUES (1, '30/60')");
      ServidorBD.Executar("INSERT INTO clientes (Cliente, Nome, Fantasia, CPFCNPJ, CEP, Endereco, Numero, Bairro, Cidade, UF, Telefone1, TipoPreco, SemImp) VALUES (101, @p0, 'MERCADO ANA', '12345678000190', 1310100, 'AV PAULISTA', '900', 'BELA VISTA', 'SAO PAULO', 'SP', '11999990000', 'A', 1)", "ANA LIMA");
      ServidorBD.Executar("INSERT INTO clientes (Cliente, Nome) VALUES (102, 'BETO SOUZA'), (103, 'CARLA DE OUTRO VENDEDOR')");
      // Client 103 belongs to seller 8, so with sovendedor true it must not arrive. Client 55
      // exists only on the device and must disappear, because the import replaces the local client
      // list.
      ServidorBD.Executar("INSERT INTO clientesporvendedor (Cliente, Vendedor) VALUES (101, 7), (102, 7), (103, 8)");
      // The work site's address is stored as XML in Obs. The import splits it into the Obras
      // fields, and the row arrives with nova false because it came from the server.
      ServidorBD.Executar("INSERT INTO clientescc (Id, Cliente, Descricao, Obs) VALUES (501, 101, 'OBRA CENTRO', @p0)",
        "<local><endereco>RUA B</endereco><numero>10</numero><complemento></complemento><bairro>SE</bairro><cidade>SAO PAULO</cidade><uf>SP</uf><contrato>C-1</contrato><pedido>P-9</pedido></local>");
      ClienteLocal(55, "CLIENTE ANTIGO");

      AbrirComunic();
      Rodar("click btnImpCli");

      // 2 clients (101 and 102) and 1 work site.
      Assert.Equal("Importados 2 Clientes/1 Obras...", Erro);
      Assert.Null(db.LocalizarUmCliente(55));
      Assert.Null(db.LocalizarUmCliente(103));
      Clientes ana = db.LocalizarUmCliente(101);
      // CEP is compared here as the number 1310100; the company import further down instead turns
      // its CEP into eight characters.
      Assert.Equal(("ANA LIMA", "MERCADO ANA", 1310100, "AV PAULISTA", "A", "30/60"), (ana.Nome, ana.Fantasia, ana.CEP, ana.Logradouro, ana.Preco, ana.pagtos));
      Assert.Equal("", db.LocalizarUmCliente(102).pagtos);
      Obras obra = db.LocalizarUmaObra(501);
      Assert.Equal((101L, "OBRA CENTRO", "RUA B", "10", "SP", "C-1", false), (obra.cliente, obra.descricao, obra.endereco, obra.numero, obra.uf, obra.contrato, obra.nova));
    }

    [Fact]
    public void ImportaAsContasEmAbertoDepoisDeConfirmar()
    {
      ServidorBD.Executar("INSERT INTO clientesporvendedor (Cliente, Vendedor) VALUES (101, 7)");
      // Row 9001 has 150 due and 50 paid, with condition A; row 9002 is fully paid, with condition
      // P, and must be skipped.
      ServidorBD.Executar("INSERT INTO areceber (Controle, Cliente, Emissao, Vencto, Valor, Pago, Condicao, Carteira) VALUES " +
        "(9001, 101, '2024-05-01', '2024-06-01', 150, 50, 'A', 3), (9002, 101, '2024-05-01', '2024-06-01', 80, 80, 'P', 3)");

      AbrirComunic();
      Rodar("click btnImpCta");
      Assert.Contains("Importar Contas?", Tela);
      // The import waits for confirmation; without the Sim answer nothing is read.
      Rodar("dialog Sim");

      Assert.Equal("Importadas 1 contas...", Erro);
      Contas c = db.LocalizarUmaConta(9001);
      // The balance is 150 − 50 = 100, kept alongside the original 150, the due date and wallet 3.
      Assert.Equal((101L, new DateTime(2024, 6, 1), 150.0, 100.0, "A", 3L), (c.Cliente, c.Vencto, c.VlrOriginal, c.VlrSaldo, c.Status, c.carteira));
      Assert.Null(db.LocalizarUmaConta(9002));
    }

    [Fact]
    public void ParaTodosOsVendedoresDeUmaRotaImportaAsContasDosClientesDaRota()
    {
      // With sovendedor false the seller link is ignored and route 3 picks the clients: 101 is on
      // route 3 and 102 on route 4, so only account 9001 comes in.
      PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutBoolean("sovendedor", false).PutLong("rota", 3).Apply();
      ServidorBD.Executar("INSERT INTO clientes (Cliente, Nome, Rota) VALUES (101, 'ANA LIMA', 3), (102, 'BETO SOUZA', 4)");
      ServidorBD.Executar("INSERT INTO areceber (Controle, Cliente, Valor, Condicao, Carteira) VALUES (9001, 101, 150, 'A', 3), (9002, 102, 80, 'A', 3)");

      AbrirComunic();
      Rodar("click btnImpCta", "dialog Sim");

      Assert.Equal("Importadas 1 contas...", Erro);
      Assert.NotNull(db.LocalizarUmaConta(9001));
      Assert.Null(db.LocalizarUmaConta(9002));
    }

    [Fact]
    public void ImportaProdutosComUnidadesAlternativasCodigosDeBarrasEGrades()
    {
      ServidorBD.Executar("INSERT INTO gruposprodutos (CodGrupo, Descricao) VALUES (1, 'BEBIDAS'), (2, 'LIMPEZA')");
      ServidorBD.Executar("INSERT INTO paraapp (Grupo) VALUES (1)");
      // Four products cover the filters: 10 for all branches, 11 for branch 1 (the configured
      // one), 12 for branch 2, and 13 inactive. Only 10 and 11 must arrive.
      ProdutoNoServidor(10, "AGUA 500ML", 1, 40);
      ProdutoNoServidor(11, "SABAO", 2, 5, filial: 1);
      ProdutoNoServidor(12, "SUCO DE OUTRA FILIAL", 1, 5, filial: 2);
      ProdutoNoServidor(13, "REFRIGERANTE INATIVO", 1, 5, inativo: 1);
      // Both products have an alternate unit and a barcode. Only product 10's are expected on the
      // device, together with its AZ grade; product 11 arrives without them.
      ServidorBD.Executar("INSERT INTO prod_ualt (Produto, Unidade, PrecoV, PrecoA, Fator) VALUES (10, 'FD', 30, 24, 12), (11, 'FD', 50, 45, 6)");
      ServidorBD.Executar("INSERT INTO codbarras (CodBarra, Produto) VALUES ('7890000000010', 10), ('7890000000011', 11)");
      ServidorBD.Executar("INSERT INTO grade (Produto, Descricao, Sigla) VALUES (10, 'AZUL', 'AZ')");

      AbrirComunic();
      Rodar("click btnImpPrd");

      Assert.Equal("Importados: 2 produtos / 1 grades...", Erro);
      Produtos p = db.LocalizarUmProduto(10);
      // With no open load, Disponivel takes the server's Estoque, 40.
      Assert.Equal(("AGUA 500ML", "BEBIDAS", 2.5, 2.0, 1.1, 40.0, "22011000"), (p.Descricao, p.Grupo, p.Preco1, p.Preco2, p.Custo, p.Disponivel, p.ncm));
      Assert.NotNull(db.LocalizarUmProduto(11));
      Assert.Null(db.LocalizarUmProduto(12));
      Assert.Null(db.LocalizarUmProduto(13));
      ualternativa u = db.LocalizarAlternativa(10);
      Assert.Equal(("FD", 30.0, 24.0, 12.0), (u.sigla, u.varejo, u.atacado, u.fator));
      Assert.Null(db.LocalizarAlternativa(11));
      Assert.Equal(10, db.LocalizarCBarra("7890000000010").produto);
      Assert.Null(db.LocalizarCBarra("7890000000011"));
      Assert.Equal(new[] { "10 AZ AZUL" }, db.ListaGrade(10).Select(g => g.Produto + " " + g.Sigla + " " + g.Descricao));
    }

    [Fact]
    public void ComCargaAbertaImportaSoOsProdutosDaCargaComOSaldoDela()
    {
      ServidorBD.Executar("INSERT INTO gruposprodutos (CodGrupo, Descricao) VALUES (1, 'BEBIDAS')");
      ProdutoNoServidor(10, "AGUA 500ML", 1, 40);
      ProdutoNoServidor(11, "SUCO", 1, 40);
      // Load 5 is open (Acertado 0) and load 4 is settled; only the open load of seller 7 counts.
      // Product 10 arrives with the load balance 12 instead of stock 40, and product 11, present
      // only in the settled load, does not arrive.
      ServidorBD.Executar("INSERT INTO carregamento (Id, Vendedor, Acertado, UID) VALUES (5, 7, 0, 'CARGA-5'), (4, 7, 1, 'CARGA-4')");
      ServidorBD.Executar("INSERT INTO carregamento_saldo (Carregamento, Produto, Qtde, Saldo) VALUES (5, 10, 20, 12), (4, 11, 20, 20)");

      AbrirComunic();
      Rodar("click btnImpPrd");

      Assert.Equal("Importados: 1 produtos / 0 grades...", Erro);
      Assert.Equal(12.0, db.LocalizarUmProduto(10).Disponivel);
      Assert.Null(db.LocalizarUmProduto(11));
    }

    [Fact]
    public void ImportaAsImagensDosProdutosDoAparelho()
    {
      ProdutoLocal();
      ProdutoNoServidor(10, "AGUA 500ML", 1, 40);
      // Image text is copied unchanged into the local product's Imagem and Image1. The image
      // import updates products already on the device, hence ProdutoLocal above.
      ServidorBD.Executar("INSERT INTO prod_imagem (Produto, Imagem, Imagem2) VALUES (10, 'iVBORw0KGgo=', '')");

      AbrirComunic();
      Rodar("click btnImpImg");

      Assert.Equal("Imagens importadas...", Erro);
      Produtos p = db.LocalizarUmProduto(10);
      Assert.Equal(("iVBORw0KGgo=", ""), (p.Imagem, p.Image1));
    }

    [Fact]
    public void ImportaAEmpresaComJurosLogoECarteiras()
    {
      // CEP 1001000 is stored on the server as a number; on the device it must come back
      // left-padded to eight characters, "01001000".
      ServidorBD.Executar("INSERT INTO filiais (Filial, RazaoSocial, NomeFantasia, CEP, Endereco, Numero, Bairro, Cidade, UF, CNPJ, Telefones, CodCidade) VALUES (1, 'EMPRESA TESTE LTDA', 'EMPRESA TESTE', 1001000, 'RUA A', '1', 'CENTRO', 'SAO PAULO', 'SP', '11222333000181', '1133334444', 3550308)");
      ServidorBD.Executar("INSERT INTO controlenfe (Filial, LogoSalvo) VALUES (1, 'TE9HTw==')");
      ServidorBD.Executar("INSERT INTO conf_gerais (Filial, JurosMensais) VALUES (1, 2.5)");
      ServidorBD.Executar("INSERT INTO carteiras (Carteira, Descricao, Sigla) VALUES (1, 'DINHEIRO', 'VIS'), (3, 'A PRAZO', 'PRZ')");

      AbrirComunic();
      Rodar("click btnImpEmp");

      Assert.Equal("Dados importados...", Erro);
      Empresa e = db.RetornarEmpresa(1);
      Assert.Equal(("EMPRESA TESTE LTDA", "01001000", "SAO PAULO", "11222333000181", "TE9HTw==", 3550308L, 2.5), (e.Nome, e.CEP, e.Cidade, e.CNPJ, e.Logo, e.codibge, e.juros));
      Assert.Equal(new[] { "1 DINHEIRO VIS", "3 A PRAZO PRZ" }, db.ListarCarteiras().OrderBy(c => c.Carteira).Select(c => c.Carteira + " " + c.Descricao + " " + c.Sigla));

      // Branch 0 in the settings: the company and its interest are those of branch 1.
      PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutLong("filial", 0).Apply();
      // With branch 0 set, the import reads branch 1's company row and interest, so juros is 2.5
      // again.
      AbrirComunic();
      Rodar("click btnImpEmp");
      Assert.Equal("Dados importados...", Erro);
      Assert.Equal(2.5, db.RetornarEmpresa(1).juros);
    }

    // ------------------------------------------------------------------ exports

    [Fact]
    public void ExportaClientesAlteradosENovosComAsObrasNovasEAcertaOsCodigosNoAparelho()
    {
      // The server already holds client 101 and work site 501, so the next codes handed out are
      // 102 and 502.
      ServidorBD.Executar("INSERT INTO clientes (Cliente, Nome) VALUES (101, 'ANA LIMA')");
      ServidorBD.Executar("INSERT INTO clientescc (Id, Cliente, Descricao) VALUES (501, 101, 'OBRA CENTRO')");
      ClienteLocal(101, "ANA LIMA SOUZA", atual: true);
      // 99000001 is a device-side code for a new client. The apostrophe and ampersand in its name
      // must reach the server unchanged.
      ClienteLocal(99000001, "D'AVILA & FILHOS", novo: true);
      db.IncluirObra(new Obras { id = 99000001, cliente = 99000001, descricao = "OBRA NOVA", endereco = "RUA C", numero = "5", uf = "SP", nova = true });
      // The sale is made for the new client, so the export must also rewrite the client code on
      // the sale.
      VendaLocal(1, 99000001, 2, 2.5);

      AbrirComunic();
      Rodar("click btnExpCli");

      // Only the work-site count is reported, followed by a newline.
      Assert.Equal("1 obras exportadas.\n", Erro);
      Assert.Equal("ANA LIMA SOUZA", ServidorBD.Valor("SELECT Nome FROM clientes WHERE Cliente = 101"));
      DataRow novo = ServidorBD.Ler("SELECT * FROM clientes WHERE Cliente = 102").Rows[0];
      Assert.Equal(("D'AVILA & FILHOS", "RUA A", "CADASTRADO ANDROID"), (novo["Nome"], novo["Endereco"], novo["Obs"]));
      Assert.Equal(7, ServidorBD.Valor("SELECT Vendedor FROM clientesporvendedor WHERE Cliente = 102"));
      DataRow obra = ServidorBD.Ler("SELECT * FROM clientescc WHERE Id = 502").Rows[0];
      Assert.Equal((102L, "OBRA NOVA"), (obra["Cliente"], obra["Descricao"]));
      Assert.Contains("<endereco>RUA C</endereco><numero>5</numero>", obra["Obs"].ToString());

      // After the export the device codes are gone. Client 99000001 is now 102 with Novo cleared,
      // the sale points at 102, and the work site is renumbered 502 and linked to 102.
      Assert.Null(db.LocalizarUmCliente(99000001));
      Assert.False(db.LocalizarUmCliente(102).Novo);
      Assert.Equal(102, db.LocalizarUmaVenda(1).Cliente);
      Assert.Equal(102, db.LocalizarUmaObra(502).cliente);
      Assert.Null(db.LocalizarUmaObra(99000001));
    }

    [Fact]
    public void ExportaAsVendasComoOrcamentosQuandoAConfiguracaoNaoPedePedidos()
    {
      ClienteLocal(101, "ANA LIMA");
      ProdutoLocal();
      VendaLocal(1, 101, 1000, 2.5);

      AbrirComunic();
      Rodar("click btnExpVen");

      Assert.Equal("1 vendas exportadas.", Erro);
      DataRow o = ServidorBD.Ler("SELECT * FROM orcamentos").Rows[0];
      // Budget numbers start at seller × 100000000 + 1, so seller 7 gets 700000001. Nota carries
      // the sequence as AND plus seven digits, and the observations end with the number padded to
      // ten digits.
      Assert.Equal((700000001L, 101L, "AND0000001", 2500m, 7, 1, "S"), (o["Orcamento"], o["Cliente"], o["Nota"], o["ValorTotal"], o["Vendedor"], o["Filial"], o["Realizado"]));
      Assert.Equal("Pagto: DINHEIRO; ENTREGAR CEDO; 0700000001", o["Observacoes"]);
      DataRow i = ServidorBD.Ler("SELECT * FROM orcamentositens").Rows[0];
      Assert.Equal((700000001L, 1, 10L, 1000m, 2.5m, 2500m, 7, "AGUA 500ML"), (i["Orcamento"], i["ItemNo"], i["Produto"], i["Qtde"], i["VlrUnitario"], i["VlrTotal"], i["Vendedor"], i["Descricao"]));
      Vendas v = db.LocalizarUmaVenda(1);
      // Troca marks the sale as sent, and the uid on the server row is the same one kept on the
      // device.
      Assert.True(v.Troca);
      Assert.Equal(v.uid, o["UID"]);

      // A product no longer on the device: the item goes with the description it was sold under.
      db.ExecutarCMD("DELETE FROM Produtos");
      // The second budget is numbered 700000002, one after seller 7's last; its item keeps the
      // description it was sold under.
      VendaLocal(2, 101, 1, 2.5);
      Rodar("click btnExpVen");
      Assert.Equal("1 vendas exportadas.", Erro);
      Assert.Equal("AGUA 500ML", ServidorBD.Valor("SELECT Descricao FROM orcamentositens WHERE Orcamento = 700000002"));
    }

    /// <summary>
    /// On a device set to English numbers and dates, the automatic sending and the screen's export
    /// send the same amounts, with the seller and branch of the settings (branch 2 here), and an
    /// instalment falls due on the day it was given.
    /// </summary>
    [Fact]
    public void EmInglesOrcamentosEParcelasSaemComOsMesmosValoresEDatas()
    {
      // Branch 2 must appear on every server row, showing that the exports take the branch from
      // the settings.
      PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutLong("filial", 2).Apply();
      ClienteLocal(101, "ANA LIMA");
      ProdutoLocal();
      VendaLocal(1, 101, 1000, 2.5);
      var cultura = System.Globalization.CultureInfo.CurrentCulture;
      // Under en-US the decimal separator is a point and dates are read month first, so any amount
      // or date built with the current culture would differ on the server.
      System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
      try
      {
        Device.Start(typeof(MainActivity));
        // The first sale goes through the automatic export and the second through the screen; both
        // must produce the same rows.
        operacoes.ExportarVendas(Application.Context).Wait();
        Assert.Equal("1 vendas exportadas.", operacoes.erro);
        VendaLocal(2, 101, 1000, 2.5);
        Rodar("click btncomunic", "click btnExpVen");
        Assert.Equal("1 vendas exportadas.", Erro);

        db.IncluirCarteira(new Carteiras { Carteira = 3, Descricao = "A PRAZO", Sigla = "PRZ" });
        foreach (int venda in new[] { 3, 4 })
        {
          VendaLocal(venda, 101, 1, 2.5);
          // The instalment's due date is written day first and its amount with a point. Read month
          // first, the first field would be an invalid month, so the expected due date proves it
          // is parsed day first.
          db.IncluirPagto(new Pagamentos { venda = venda, carteira = 3, valor = 2.5, parcelas = "<parcelas><par><vencto>31/07/2030</vencto><valor>2.50</valor><obs></obs></par></parcelas>" });
          // Sale 3 is sent as an order by the automatic path; sale 4 waits for the screen once
          // exppedidos is turned on.
          if (venda == 3)
            operacoes.ExportarPedidos(Application.Context, false).Wait();
        }
        PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutBoolean("exppedidos", true).Apply();
        Rodar("back", "click btncomunic", "click btnExpVen");
        // The order export ends its message with a newline, unlike the budget export.
        Assert.Equal("1 vendas exportadas.\n", Erro);
      }
      finally
      {
        // Restored before the assertions, so the strings built below from server values use the
        // run's own culture, where the expected values carry decimal commas.
        System.Globalization.CultureInfo.CurrentCulture = cultura;
      }
      // Both budgets hold 2500 as total and as goods value, with seller 7 and branch 2, whichever
      // path sent them.
      Assert.Equal(new[] { "2500,00 2500,00 7 2", "2500,00 2500,00 7 2" },
        ServidorBD.Ler("SELECT ValorTotal, VlrMercadoria, Vendedor, Filial FROM orcamentos ORDER BY Orcamento").Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2] + " " + r[3]));
      Assert.Equal(new[] { "1000,000 2500,00 7", "1000,000 2500,00 7" },
        ServidorBD.Ler("SELECT Qtde, VlrTotal, Vendedor FROM orcamentositens ORDER BY Orcamento").Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2]));
      // Each order left one receivable of 2.50 on the same due date, so the two paths also agree
      // on dates.
      Assert.Equal(new[] { "2030-07-31 2,50", "2030-07-31 2,50" },
        ServidorBD.Ler("SELECT DATE_FORMAT(Vencto, '%Y-%m-%d'), Valor FROM areceber ORDER BY Controle").Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
    }

    [Fact]
    public void ComEnvioAutomaticoGravarAVendaJaAEnviaAoServidor()
    {
      ClienteLocal(101, "ANA LIMA");
      ProdutoLocal();
      VendaLocal(1, 101, 1000, 2.5);
      // Both automatic-send tests clear the sale's uid before the sale is opened and saved on the
      // sales screen.
      db.con.Execute("UPDATE Vendas SET uid = ''");
      var e = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();
      e.PutBoolean("automatico", true);
      e.Apply();

      Device.Start(typeof(MainActivity));
      // Opens the sales list, picks the first sale and saves it; with automatico on, saving also
      // runs the export.
      Rodar("click btnverven", "item listVendas 0", "click bVenGravar");

      Assert.Contains("Toast: 1 vendas exportadas.", Device.Log.ToString());
      Assert.Equal(101L, ServidorBD.Valor("SELECT Cliente FROM orcamentos"));
      Assert.True(db.LocalizarUmaVenda(1).Troca);
    }

    [Fact]
    public void ComEnvioAutomaticoESemServidorAVendaSoEGravada()
    {
      // With the unreachable server, saving must only store the sale: no export message in the
      // log, and Troca stays false.
      Configurar(Desligado, pedidos: false);
      ClienteLocal(101, "ANA LIMA");
      ProdutoLocal();
      VendaLocal(1, 101, 1000, 2.5);
      db.con.Execute("UPDATE Vendas SET uid = ''");
      PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutBoolean("automatico", true).Apply();

      Device.Start(typeof(MainActivity));
      Rodar("click btnverven", "item listVendas 0", "click bVenGravar");

      Assert.Contains("Toast: Venda gravada...", Device.Log.ToString());
      Assert.DoesNotContain("Exportar", Device.Log.ToString());
      Assert.False(db.LocalizarUmaVenda(1).Troca);
    }

    [Fact]
    public void ONumeroDoOrcamentoSegueOUltimoDoVendedorMesmoAcimaDoVendedor21()
    {
      // Seller 22 gives a base of 22 × 100000000 = 2200000000, above Int32's 2147483647, while
      // seller 21's 2100000000 still fits. The next number must continue from the existing
      // 2200000001, giving 2200000002.
      PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutLong("vendedor", 22).Apply();
      ServidorBD.Executar("INSERT INTO orcamentos (Orcamento, UID) VALUES (2200000001, 'DE OUTRO APARELHO')");
      ClienteLocal(101, "ANA LIMA");
      ProdutoLocal();
      VendaLocal(1, 101, 1, 2.5);

      AbrirComunic();
      Rodar("click btnExpVen");

      Assert.Equal("1 vendas exportadas.", Erro);
      Assert.Equal(db.LocalizarUmaVenda(1).uid, ServidorBD.Valor("SELECT UID FROM orcamentos WHERE Orcamento = 2200000002"));
    }

    [Fact]
    public void ExportaAsVendasComoPedidosComEstoqueContasACaixaERecebimentos()
    {
      Configurar("127.0.0.1", pedidos: true);
      ClienteLocal(101, "ANA LIMA");
      ProdutoLocal();
      // Wallets 1 and 3 are on the device, so both payments can be sent.
      db.IncluirCarteira(new Carteiras { Carteira = 1, Descricao = "DINHEIRO", Sigla = "VIS" });
      db.IncluirCarteira(new Carteiras { Carteira = 3, Descricao = "A PRAZO", Sigla = "PRZ" });
      VendaLocal(1, 101, 2, 2.5);
      // 2 paid in wallet 1 with no instalments, and 3 in wallet 3 with one instalment, together
      // making the sale's 5.
      db.IncluirPagto(new Pagamentos { venda = 1, carteira = 1, valor = 2, parcelas = "" });
      db.IncluirPagto(new Pagamentos { venda = 1, carteira = 3, valor = 3, parcelas = "<parcelas><par><vencto>01/07/2030</vencto><valor>3,00</valor><obs></obs></par></parcelas>" });
      ProdutoNoServidor(10, "AGUA 500ML", 1, 40);
      // Stock is held both in produtos.Estoque and in estoques for branch 1; a sale of 2 must
      // bring both from 40 down to 38.
      ServidorBD.Executar("INSERT INTO estoques (Produto, Filial, Qtde) VALUES (10, 1, 40)");

      AbrirComunic();
      Rodar("click btnExpVen");

      Assert.Equal("1 vendas exportadas.\n", Erro);
      // The export finds or creates the account described as VENDAS ANDROID, and every cash entry
      // must be allocated to it.
      long conta = Convert.ToInt64(ServidorBD.Valor("SELECT Conta FROM contas WHERE Descricao = 'VENDAS ANDROID'"));
      DataRow v = ServidorBD.Ler("SELECT * FROM vendas").Rows[0];
      Assert.Equal((700000001L, 101L, 5m, "DINHEIRO", 7, 1), (v["Controle"], v["Cliente"], v["ValorTotal"], v["DadosPagto"], v["Vendedor"], v["Filial"]));
      Assert.Equal("10 2,000 2,5000 5,00", string.Join(",", ServidorBD.Ler("SELECT * FROM vendasitens").Rows.Cast<DataRow>().Select(r => r["Produto"] + " " + r["Qtde"] + " " + r["VlrUnitario"] + " " + r["VlrTotal"])));
      Assert.Equal("700000001 VENDAS 2,000", string.Join(",", ServidorBD.Ler("SELECT * FROM movtoprodutos").Rows.Cast<DataRow>().Select(r => r["CodMovimento"] + " " + r["Operacao"] + " " + r["QtdeSaida"])));
      Assert.Equal(38m, ServidorBD.Valor("SELECT Estoque FROM produtos WHERE CodProduto = 10"));
      Assert.Equal(38m, ServidorBD.Valor("SELECT Qtde FROM estoques WHERE Produto = 10"));
      // The cash part becomes a paid receivable (P, 2 of 2, wallet 1) and the instalment an open
      // one (A, 3 with nothing paid, wallet 3) carrying its due date; they are numbered 700000001
      // and 700000002.
      Assert.Equal(new[] { "700000001 P 2,00 2,00 1", "700000002 A 3,00 0,00 3 2030-07-01" },
        ServidorBD.Ler("SELECT Controle, Condicao, Valor, Pago, Carteira, DATE_FORMAT(Vencto, '%Y-%m-%d') AS V FROM areceber ORDER BY Controle").Rows.Cast<DataRow>()
          .Select(r => r[0] + " " + r[1] + " " + r[2] + " " + r[3] + " " + r[4] + (r[1].ToString() == "A" ? " " + r[5] : "")));
      // Only the paid receivable gets a receipt.
      Assert.Equal(700000001L, ServidorBD.Valor("SELECT Conta FROM recebimentos"));
      // Four cash entries: two for each payment, 2 twice and 3 twice.
      Assert.Equal(new[] { "VIS 2,00", "VPZ 3,00", "XVP 3,00", "XVV 2,00" },
        ServidorBD.Ler("SELECT Movto, Entrada FROM movtocaixa ORDER BY Movto").Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
      Assert.Equal(conta, Convert.ToInt64(ServidorBD.Valor("SELECT DISTINCT Alocacao FROM movtocaixa")));
      Vendas local = db.LocalizarUmaVenda(1);
      // Besides marking the sale as sent, the device keeps the sale's server number in registro.
      Assert.Equal((true, 700000001L), (local.Troca, local.registro));
    }

    /// <summary>A payment in a wallet that is not on the device: the sale is neither sent nor marked as sent.</summary>
    [Fact]
    public void UmaVendaPagaNumaCarteiraQueNaoEstaNoAparelhoNaoETransmitida()
    {
      Configurar("127.0.0.1", pedidos: true);
      ClienteLocal(101, "ANA LIMA");
      ProdutoLocal();
      VendaLocal(1, 101, 2, 2.5);
      // Wallet 9 is not on the device.
      db.IncluirPagto(new Pagamentos { venda = 1, carteira = 9, valor = 5, parcelas = "" });

      AbrirComunic();
      Rodar("click btnExpVen");
      Assert.Contains("Toast: Exportar vendas (C): ", Device.Log.ToString());
      // The automatic path counts the sale but reports it as not transmitted; no server sale
      // appears and Troca stays false.
      operacoes.ExportarPedidos(Application.Context, false).Wait();
      Assert.StartsWith("1 vendas exportadas.\nNão Transmitido 1: ", operacoes.erro);
      Assert.Equal(0L, ServidorBD.Valor("SELECT COUNT(*) FROM vendas"));
      Assert.False(db.LocalizarUmaVenda(1).Troca);
    }

    [Fact]
    public void ExportaOsRecebimentosBaixandoAsContasENaCargaAberta()
    {
      ServidorBD.Executar("INSERT INTO areceber (Controle, Cliente, Valor, Pago, Condicao, Carteira) VALUES (9001, 101, 150, 0, 'A', 3), (9002, 101, 80, 0, 'A', 3)");
      // Open load 5 of seller 7, so each receipt is also recorded against it in
      // carregamento_recebidos.
      ServidorBD.Executar("INSERT INTO carregamento (Id, Vendedor, Acertado, UID) VALUES (5, 7, 0, 'CARGA-5')");
      // Mode Q settles 9001 in full (150, condition P). Mode P pays 30 of 9002, which stays open
      // with condition A.
      db.IncluirRecbto(new Recebimentos { id = 9001, data = DateTime.Today, valor = 150, carteira = 1, modo = "Q", obs = "" });
      db.IncluirRecbto(new Recebimentos { id = 9002, data = DateTime.Today, valor = 30, carteira = 1, modo = "P", obs = "" });

      AbrirComunic();
      Rodar("click btnExpRec");

      Assert.Contains("Toast: Recebimentos Enviados...", Device.Log.ToString());
      Assert.Equal(new[] { "9001 150,00 P", "9002 30,00 A" },
        ServidorBD.Ler("SELECT Controle, Pago, Condicao FROM areceber ORDER BY Controle").Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2]));
      DataTable r2 = ServidorBD.Ler("SELECT Conta, Valor, Carteira, Obs, UID FROM recebimentos ORDER BY Conta");
      // Obs and UID carry the seller padded to three digits, 007.
      Assert.Equal(new[] { "9001 150,00 1 ANDROID - Vendedor 007", "9002 30,00 1 ANDROID - Vendedor 007" }, r2.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2] + " " + r[3]));
      Assert.StartsWith("AND007", r2.Rows[0]["UID"].ToString());
      Assert.Equal(new[] { "5 9001 150,00", "5 9002 30,00" },
        ServidorBD.Ler("SELECT Carregamento, Conta, Valor FROM carregamento_recebidos ORDER BY Conta").Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2]));
      // Receipts that were sent are removed from the device.
      Assert.Empty(db.ListarRecbtos());
    }

    [Fact]
    public void OBackupEnviaOsDadosDoAparelhoParaOServidor()
    {
      ClienteLocal(101, "ANA LIMA");
      VendaLocal(1, 101, 2, 2.5);

      AbrirComunic();
      Rodar("click btnBACKUP");

      Assert.Equal("Backup realizado", Erro);
      foreach (string t in new[] { "aux_xclie", "aux_xctas", "aux_xlogs", "aux_xvendas", "aux_xitens", "aux_xpagtos" })
        Assert.Equal(1L, ServidorBD.Valor("SELECT COUNT(*) FROM " + t));
      // The stored content is JSON text encoded in base64, so it is decoded before looking for a
      // field.
      Assert.Contains("\"Nome\":\"ANA LIMA\"", Encoding.UTF8.GetString(Convert.FromBase64String(ServidorBD.Valor("SELECT base64 FROM aux_xclie").ToString())));
      Assert.Contains("\"Descricao\":\"AGUA 500ML\"", Encoding.UTF8.GetString(Convert.FromBase64String(ServidorBD.Valor("SELECT base64 FROM aux_xitens").ToString())));
    }

    [Fact]
    public void EnviaOsPedidosComoEmpenhosEApagaOsDoAparelho()
    {
      ClienteLocal(101, "ANA LIMA");
      ClienteLocal(102, "BETO SOUZA");
      VendaLocal(1, 101, 3, 2.5);
      VendaLocal(2, 102, 1, 2.5);
      ProdutoNoServidor(10, "AGUA 500ML", 1, 40);
      // The existing commitment 4 makes the new ones 5 and 6, one per sale, with Funcionario set
      // to seller 7 and Area to the sale's client.
      ServidorBD.Executar("INSERT INTO empenho (Id, Funcionario) VALUES (4, 9)");

      AbrirComunic();
      Rodar("click btnEMPENHAR");
      Assert.Contains("Este processo vai enviar todos os pedidos feitos como empenhos", Tela);
      // The dialog's button is labelled "O K".
      Rodar("dialog O K");
      Assert.Equal("+++ Envio Terminado +++", Erro);

      // The sending runs in the background: wait for it to delete the sale from the device.
      for (int i = 0; i < 100 && db.LocalizarUmaVenda(2) != null; i++) Thread.Sleep(100);
      Assert.Empty(db.ListarVendas());
      Assert.Empty(db.ListarItensGeral());
      Assert.Equal(new[] { "5 7 101", "6 7 102" },
        ServidorBD.Ler("SELECT Id, Funcionario, Area FROM empenho WHERE Id > 4 ORDER BY Id").Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2]));
      Assert.Equal(new[] { "5 10 AGUA 500ML 3,000", "6 10 AGUA 500ML 1,000" },
        ServidorBD.Ler("SELECT * FROM empenhoitens ORDER BY Empenho").Rows.Cast<DataRow>().Select(r => r["Empenho"] + " " + r["Produto"] + " " + r["Descricao"] + " " + r["Qtde"]));
      // Each commitment moves stock out under operation EMPENHO, with a uid of EMPENHO plus the
      // commitment number in eight digits; 40 − 3 − 1 leaves 36.
      Assert.Equal(new[] { "EMPENHO 3,000 EMPENHO00000005", "EMPENHO 1,000 EMPENHO00000006" },
        ServidorBD.Ler("SELECT * FROM movtoprodutos ORDER BY UID").Rows.Cast<DataRow>().Select(r => r["Operacao"] + " " + r["QtdeSaida"] + " " + r["UID"]));
      Assert.Equal(36m, ServidorBD.Valor("SELECT Estoque FROM produtos WHERE CodProduto = 10"));
    }

    /// <summary>
    /// The wait runs out (1 s here) on a server that takes the request and never answers
    /// (127.0.0.2, this machine too): each call is an error, not the answer of the call before it,
    /// which had succeeded.
    /// </summary>
    [Fact]
    public void UmServidorQueNaoRespondeNaEsperaDaErroEmVezDaRespostaAnterior()
    {
      // The company row lets the company import succeed in the first, working round.
      ServidorBD.Executar("INSERT INTO filiais (Filial, RazaoSocial, CEP, CodCidade) VALUES (1, 'EMPRESA TESTE LTDA', 1001000, 3550308)");
      ClienteLocal(101, "ANA LIMA");
      ProdutoLocal();
      VendaLocal(1, 101, 1, 2.5);
      Device.Start(typeof(MainActivity));
      // In the first round an export, a raw read and the company import all succeed, so a stale
      // answer later would look like a success.
      operacoes.ExportarVendas(Application.Context).Wait();
      Assert.Equal("1 vendas exportadas.", operacoes.erro);
      Assert.NotNull(publico.APILer("SELECT 1 AS Um", Application.Context));
      AbrirComunic();
      Rodar("click btnImpEmp");
      Assert.Equal("Dados importados...", Erro);
      VendaLocal(2, 101, 1, 2.5);

      // This listener accepts connections on a second loopback address but never replies, so
      // requests hang until the wait runs out.
      var mudo = new TcpListener(IPAddress.Parse("127.0.0.2"), 63313);
      mudo.Start();
      try
      {
        PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutString("servidor", "127.0.0.2").Apply();
        // The wait is lowered to 1 s so each hanging call fails quickly.
        publico.espera = 1000;
        Rodar("click btnExpVen");
        // Budget numbering asks the server first, so its error stops the export before anything is
        // sent and sale 2 stays unsent.
        Assert.Equal("Proximo Orçamento: Erro api...", Erro);
        operacoes.ExportarVendas(Application.Context).Wait();
        Assert.Equal("Proximo Orçamento: Erro api...", operacoes.erro);
        Assert.False(db.LocalizarUmaVenda(2).Troca);
        Assert.Null(publico.APILer("SELECT 2 AS Dois", Application.Context));
        Assert.False(publico.APIExecutar("DELETE FROM clientes", Application.Context));

        publico.tipoc = "C";
        // Conference screen for type C. The first search runs against the working server with the
        // normal wait, the second against the silent one.
        Device.Start(typeof(aconferencia));
        (serv.servidor, publico.espera) = ("127.0.0.1", 30000);
        // Against the working server the search gets a real answer: no load for that day.
        Rodar("type tData 01/06/2024", "click bbuscar");
        Assert.Contains("\"Não achou carregamento...\"", Tela);
        (serv.servidor, publico.espera) = ("127.0.0.2", 1000);
        // The same search, back on the silent address, must report the API error instead of the
        // previous answer.
        Rodar("click bbuscar");
        Assert.Contains("\"Ler carregamento: Erro api...\"", Tela);
      }
      finally
      {
        // The five calls still waiting fail once it stops, and log it: the next test starts after them.
        double logs = db.RetornarDouble("SELECT COUNT(*) FROM elog WHERE modulo = 'API'");
        // Counted before stopping, so the loop below waits for exactly five new API log rows: the
        // two budget lookups, the read, the execute and the load search.
        mudo.Stop();
        // Polls for up to 100 × 100 ms = 10 s.
        for (int i = 0; i < 100 && db.RetornarDouble("SELECT COUNT(*) FROM elog WHERE modulo = 'API'") < logs + 5; i++) Thread.Sleep(100);
      }
    }

    // ------------------------------------------------------------------ without the API: straight to MySQL

    /// <summary>
    /// Opened on its own (as Android restores the screen after the app was killed), the screen has no
    /// server address from the menu: the API check fails and every job talks to MariaDB directly.
    /// </summary>
    static void AbrirSemApi()
    {
      // Starting aComunic itself leaves no address from the menu, so the check fails and apiready
      // is false.
      Device.Start(typeof(aComunic));
      Assert.Equal("ATENÇÃO: Servidor inacessível...", Erro);
      Assert.False(publico.apiready);
    }

    [Fact]
    public void SemApi_AsImportacoesLeemDiretoDoMySql()
    {
      ServidorBD.Executar("INSERT INTO filiais (Filial, RazaoSocial, CEP, CodCidade) VALUES (1, 'EMPRESA TESTE LTDA', 1001000, 3550308)");
      ServidorBD.Executar("INSERT INTO carteiras (Carteira, Descricao, Sigla) VALUES (1, 'DINHEIRO', 'VIS')");
      ServidorBD.Executar("INSERT INTO clientes (Cliente, Nome) VALUES (101, 'ANA LIMA')");
      ServidorBD.Executar("INSERT INTO clientesporvendedor (Cliente, Vendedor) VALUES (101, 7)");
      ServidorBD.Executar("INSERT INTO clientescc (Id, Cliente, Descricao) VALUES (501, 101, 'OBRA CENTRO')");
      // 150 due with 50 paid arrives with a balance of 100, as it does through the API.
      ServidorBD.Executar("INSERT INTO areceber (Controle, Cliente, Emissao, Vencto, Valor, Pago, Condicao, Carteira) VALUES (9001, 101, '2024-05-01', '2024-06-01', 150, 50, 'A', 3)");
      ServidorBD.Executar("INSERT INTO gruposprodutos (CodGrupo, Descricao) VALUES (1, 'BEBIDAS')");
      ServidorBD.Executar("INSERT INTO paraapp (Grupo) VALUES (1)");
      ProdutoNoServidor(10, "AGUA 500ML", 1, 40);
      ServidorBD.Executar("INSERT INTO prod_ualt (Produto, Unidade, PrecoV, PrecoA, Fator) VALUES (10, 'FD', 30, 24, 12)");
      ServidorBD.Executar("INSERT INTO prod_imagem (Produto, Imagem, Imagem2) VALUES (10, 'iVBORw0KGgo=', '')");

      AbrirSemApi();
      Rodar("click btnImpEmp");
      Assert.Equal("Dados importados...", Erro);
      Rodar("click btnImpCli");
      Assert.Equal("Importados 1 Clientes/1 Obras...", Erro);
      Rodar("click btnImpCta", "dialog Sim");
      Assert.Equal("Importadas 1 contas...", Erro);
      Rodar("click btnImpPrd");
      // With no grades on the server the grade count is 0.
      Assert.Equal("Importados: 1 produtos / 0 grades...", Erro);
      Rodar("click btnImpImg");
      Assert.Equal("Imagens importadas...", Erro);

      Assert.Equal(("EMPRESA TESTE LTDA", 0.0), (db.RetornarEmpresa(1).Nome, db.RetornarEmpresa(1).juros));
      Assert.Equal("DINHEIRO", db.LocalizarUmaCarteira(1).Descricao);
      Assert.Equal("ANA LIMA", db.LocalizarUmCliente(101).Nome);
      Assert.Equal("OBRA CENTRO", db.LocalizarUmaObra(501).descricao);
      Assert.Equal(100.0, db.LocalizarUmaConta(9001).VlrSaldo);
      Assert.Equal(12.0, db.LocalizarAlternativa(10).fator);
      Assert.Equal("iVBORw0KGgo=", db.LocalizarUmProduto(10).Imagem);
    }

    [Fact]
    public void SemApi_AsExportacoesGravamDiretoNoMySql()
    {
      Configurar("127.0.0.1", pedidos: true);
      // A new device client; on the empty server table it becomes client 1.
      ClienteLocal(99000001, "BETO SOUZA", novo: true);
      ProdutoLocal();
      db.IncluirCarteira(new Carteiras { Carteira = 1, Descricao = "DINHEIRO", Sigla = "VIS" });
      VendaLocal(1, 99000001, 2, 2.5);
      db.IncluirPagto(new Pagamentos { venda = 1, carteira = 1, valor = 5, parcelas = "" });
      ProdutoNoServidor(10, "AGUA 500ML", 1, 40);
      ServidorBD.Executar("INSERT INTO areceber (Controle, Cliente, Valor, Pago, Condicao, Carteira) VALUES (9001, 101, 150, 0, 'A', 3)");
      db.IncluirRecbto(new Recebimentos { id = 9001, data = DateTime.Today, valor = 150, carteira = 1, modo = "Q", obs = "" });

      AbrirSemApi();
      // Receipts first, clients next and sales last: the sale refers to 99000001, which has become
      // client 1 by the time the sale is sent.
      Rodar("click btnExpRec");
      Assert.Contains("Toast: Recebimentos Enviados...", Device.Log.ToString());
      Rodar("click btnExpCli");
      Assert.Equal("1 clientes exportados.", Erro);
      Rodar("click btnExpVen");
      Assert.Equal("1 vendas exportadas.\n", Erro);

      Assert.Equal("BETO SOUZA", ServidorBD.Valor("SELECT Nome FROM clientes WHERE Cliente = 1"));
      Assert.Equal(1L, ServidorBD.Valor("SELECT Cliente FROM vendas WHERE Controle = 700000001"));
      Assert.Equal(38m, ServidorBD.Valor("SELECT Estoque FROM produtos WHERE CodProduto = 10"));
      // One cash payment gives two cash entries. recebimentos holds two rows: one for account 9001
      // and one for the sale's paid payment.
      Assert.Equal(2L, ServidorBD.Valor("SELECT COUNT(*) FROM movtocaixa"));
      Assert.Equal("P", ServidorBD.Valor("SELECT Condicao FROM areceber WHERE Controle = 9001"));
      Assert.Equal(2L, ServidorBD.Valor("SELECT COUNT(*) FROM recebimentos"));
      Assert.True(db.LocalizarUmaVenda(1).Troca);
      Assert.Empty(db.ListarRecbtos());
    }
  }
}
