/*
 * Drives the customer list and editor screens with scripted taps and typing, then checks both the
 * screen text and the rows stored through MeuDB. Each test seeds the table and starts at the list.
 * The screen type after a save shows whether the save went through (back on the list) or was
 * refused (still in the editor). New customers get device codes and the Novo flag, while edited
 * server customers keep their code and get Atual.
 */
using Android.Host;
using DaltaTro.Resources.DataHelper;
using Xunit;

namespace DaltaTro.Tests
{
  public class aEdClienteTests : Teste
  {
    readonly MeuDB db = new MeuDB();

    /// <summary>
    /// Builds a customer as it would arrive from the server: Novo and Atual both false, price tier
    /// "V", and the same text in Nome and Fantasia.
    /// </summary>
    static Clientes Cliente(long codigo, string nome, string doc) => new Clientes
    {
      Cliente = codigo, Nome = nome, Fantasia = nome, CNPJ = doc, IE = "", CEP = 1001000, Logradouro = "RUA A",
      Numero = "10", Complemento = "", Bairro = "CENTRO", Cidade = "SAO PAULO", UF = "SP", Fone1 = "", Fone2 = "",
      EMail = "", Preco = "V", pagtos = "", Novo = false, Atual = false
    };

    [Fact]
    public void NovoClienteGanhaCodigoDoAparelhoEApareceNaLista()
    {
      Device.Start(typeof(aClientes));
      Rodar("click bNovo");
      Assert.IsType<aEdCliente>(Device.Current);
      Rodar("type EdCliNome MARIA DA SILVA", "type EdCliCNPJ 529.982.247-25", "type EdCliCEP 01001-000",
            "type EdCliCidade SAO PAULO", "type EdCliUF SP", "click bGravar");

      Assert.IsType<aClientes>(Device.Current);
      // With no customers stored, the new code is 99000001; the other tests expect 99000124 once
      // customer 123 exists.
      Assert.Contains("99000001 | MARIA DA SILVA", Tela);
      Clientes c = db.LocalizarUmCliente(99000001);
      // The document is stored without its dots and dash, and CEP "01001-000" becomes the number
      // 1001000, losing its leading zero.
      Assert.Equal("52998224725", c.CNPJ);
      Assert.Equal(1001000, c.CEP);
      Assert.Equal("V", c.Preco);
      Assert.True(c.Novo);
      Assert.Single(db.ListarClientesNovos());
    }

    [Fact]
    public void CpfComDigitoErradoERecusado()
    {
      Device.Start(typeof(aClientes));
      // Only the last check digit differs from the valid CPF in the first test, so the refusal
      // comes from the digit check; the editor stays open and nothing is stored.
      Rodar("click bNovo", "type EdCliNome JOAO", "type EdCliCNPJ 529.982.247-26", "click bGravar");

      Assert.IsType<aEdCliente>(Device.Current);
      Assert.Contains("Toast: CPF inválido", Device.Log.ToString());
      Assert.Empty(db.ListarClientes(""));
    }

    [Fact]
    public void CnpjConfereOsDigitosEUmDocumentoJaCadastradoERecusado()
    {
      db.IncluirCliente(Cliente(123, "LOJA UM", "52998224725"));
      Device.Start(typeof(aClientes));
      Rodar("click bNovo", "type EdCliNome LOJA DOIS", "type EdCliCNPJ 11.222.333/0001-82", "click bGravar");
      Assert.Contains("Toast: CNPJ inválido", Device.Log.ToString());

      // Each step retypes the field on the still-open editor. After the bad CNPJ digit, the CPF
      // already held by customer 123 is refused as a duplicate, and only the valid, unused CNPJ
      // saves.
      Rodar("type EdCliCNPJ 529.982.247-25", "click bGravar");
      Assert.Contains("Toast: CPF/CNPJ já cadastrado", Device.Log.ToString());

      Rodar("type EdCliCNPJ 11.222.333/0001-81", "click bGravar");
      Assert.IsType<aClientes>(Device.Current);
      Assert.Equal("11222333000181", db.LocalizarUmCliente(99000124).CNPJ);
    }

    [Fact]
    public void ClienteSemDocumentoEGravadoMesmoComOutroSemDocumentoJaCadastrado()
    {
      // Blank documents are exempt from the duplicate check, so a second customer without one
      // still saves.
      db.IncluirCliente(Cliente(123, "LOJA UM", ""));
      Device.Start(typeof(aClientes));
      Rodar("click bNovo", "type EdCliNome LOJA DOIS", "click bGravar");

      Assert.IsType<aClientes>(Device.Current);
      Assert.Equal("LOJA DOIS", db.LocalizarUmCliente(99000124).Nome);
    }

    [Fact]
    public void ToqueLongoEditaUmClienteDoServidorQueSaiComoAtualizado()
    {
      db.IncluirCliente(Cliente(123, "LOJA UM", "52998224725"));
      Device.Start(typeof(aClientes));
      Rodar("longitem listCli 0");
      Assert.IsType<aEdCliente>(Device.Current);
      Assert.Contains("EdCliNome EditText \"LOJA UM\"", Tela);

      Rodar("type EdCliNome LOJA UM LTDA", "type EdCliFone1 11 5555-0000", "click bGravar");
      Assert.IsType<aClientes>(Device.Current);
      Assert.Contains("000123 | LOJA UM LTDA", Tela);
      Clientes c = db.LocalizarUmCliente(123);
      Assert.True(c.Atual);
      Assert.Equal("11 5555-0000", c.Fone1);
      // Editing sets Atual rather than Novo, so the customer is listed among the old ones; codes
      // under eight digits are shown padded to six.
      Assert.Equal(123, Assert.Single(db.ListarClientesAntigos()).Cliente);
    }

    [Fact]
    public void ExcluirApagaOClienteDepoisDeConfirmar()
    {
      db.IncluirCliente(Cliente(123, "LOJA UM", "52998224725"));
      Device.Start(typeof(aClientes));
      Rodar("longitem listCli 0", "click bExcluirCli");
      Assert.Contains("Excluir Cliente?", Tela);

      Rodar("dialog Sim");
      Assert.IsType<aClientes>(Device.Current);
      Assert.DoesNotContain("LOJA UM", Tela);
      Assert.Null(db.LocalizarUmCliente(123));
    }
  }
}
