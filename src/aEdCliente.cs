/*
 * Loads or creates one Clientes record, fills the form from it and writes the form back to it.
 * OnCreate reads the pref "cliente". A value of 0 sets novo and builds a blank record coded by
 * db.PrxCliente, with the delete button hidden; any other value loads that customer. Either way,
 * MontarTela then copies the record into the fields. GravarClick checks the CPF/CNPJ, copies the
 * trimmed fields back into the same cli, then inserts or updates it. ExcluirClick deletes it after
 * a confirmation. Both close the screen only on success and otherwise leave db.resultado in tErro.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Preferences;
using Android.Content.PM;
using DaltaTro.Resources.DataHelper;

namespace DaltaTro
{
    /// <summary>
    /// Creates or edits one customer. aClientes writes the code in the pref "cliente": 0 for a new
    /// customer, which takes its code from PrxCliente, otherwise the code of the customer to load.
    /// </summary>
    [Activity(Label = "Cadastro de Cliente", ScreenOrientation = ScreenOrientation.Portrait)]
    public class aEdCliente : Activity
    {
        MeuDB db = new MeuDB();
        /// <summary>
        /// The record being edited; GravarClick writes into this same object, so the members the
        /// form lacks (Novo, Atual, pagtos) keep the values loaded or set in OnCreate.
        /// </summary>
        Clientes cli;
        /// <summary>
        /// True only for a customer created on this screen; it selects IncluirCliente over
        /// AtualizarCliente and turns on the duplicate-document check.
        /// </summary>
        bool novo;
        ISharedPreferences config;
        TextView tvoltar;
        TextView tCodigo;
        TextView tErro;
        EditText tNome;
        EditText tFantasia;
        EditText tCNPJ;
        EditText tIE;
        EditText tCEP;
        EditText tLogradouro;
        EditText tNumero;
        EditText tComplemento;
        EditText tBairro;
        EditText tCidade;
        EditText tUF;
        EditText tFone1;
        EditText tFone2;
        EditText tEMail;
        EditText tPreco;
        Button bGravar;
        Button bExcluir;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.aEdCliente);
            config = PreferenceManager.GetDefaultSharedPreferences(this);
            tvoltar = FindViewById<TextView>(Resource.Id.tvoltar);
            tvoltar.Click += (s, e) => {
                Finish();
            };
            tCodigo = FindViewById<TextView>(Resource.Id.tCodCli);
            tErro = FindViewById<TextView>(Resource.Id.tErro);
            tNome = FindViewById<EditText>(Resource.Id.EdCliNome);
            tFantasia = FindViewById<EditText>(Resource.Id.EdCliFantasia);
            tCNPJ = FindViewById<EditText>(Resource.Id.EdCliCNPJ);
            tIE = FindViewById<EditText>(Resource.Id.EdCliIE);
            tCEP = FindViewById<EditText>(Resource.Id.EdCliCEP);
            tLogradouro = FindViewById<EditText>(Resource.Id.EdCliLogradouro);
            tNumero = FindViewById<EditText>(Resource.Id.EdCliNumero);
            tComplemento = FindViewById<EditText>(Resource.Id.EdCliComplemento);
            tBairro = FindViewById<EditText>(Resource.Id.EdCliBairro);
            tCidade = FindViewById<EditText>(Resource.Id.EdCliCidade);
            tUF = FindViewById<EditText>(Resource.Id.EdCliUF);
            tFone1 = FindViewById<EditText>(Resource.Id.EdCliFone1);
            tFone2 = FindViewById<EditText>(Resource.Id.EdCliFone2);
            tEMail = FindViewById<EditText>(Resource.Id.EdCliEMail);
            tPreco = FindViewById<EditText>(Resource.Id.EdCliPreco);
            bGravar = FindViewById<Button>(Resource.Id.bGravar);
            bGravar.Click += GravarClick;
            bExcluir = FindViewById<Button>(Resource.Id.bExcluirCli);
            bExcluir.Click += ExcluirClick;
            try
            {
                long codigo = config.GetLong("cliente", 0);
                novo = (codigo == 0);
                if (novo)
                {
                    // Codes made on the device start at 99000000 and are flagged Novo until the
                    // export gives them the server's code; "V" is the retail price tier. No string
                    // member may stay null: AtualizarCliente trims them all.
                    cli = new Clientes();
                    cli.Cliente = db.PrxCliente();
                    // PrxCliente reports failure through resultado rather than through its return
                    // value, so the check must follow the call.
                    if (db.resultado != "OK")
                    {
                        tErro.Text = db.resultado;
                        return;
                    }
                    cli.Novo = true;
                    cli.Nome = ""; cli.Fantasia = ""; cli.CNPJ = ""; cli.IE = ""; cli.Logradouro = "";
                    cli.Numero = ""; cli.Complemento = ""; cli.Bairro = ""; cli.Cidade = ""; cli.UF = "";
                    cli.Fone1 = ""; cli.Fone2 = ""; cli.EMail = ""; cli.Preco = "V"; cli.pagtos = "";
                    // A record not yet stored has nothing to delete.
                    bExcluir.Visibility = ViewStates.Gone;
                }
                else
                {
                    cli = db.LocalizarUmCliente(codigo);
                    // A null result stops here with the message in tErro, before MontarTela, so
                    // the fields stay empty.
                    if (cli == null)
                    {
                        tErro.Text = db.resultado;
                        return;
                    }
                }
                MontarTela();
            }
            catch (Exception e)
            {
                tErro.Text = "Erro (Main): " + e.Message;
            }
        }

        private void MontarTela()
        {
            // Six-digit padding: code 1234 shows as 001234, while a device code such as 99000001
            // is wider and shows whole.
            tCodigo.Text = string.Format("{0:000000}", cli.Cliente);
            tNome.Text = cli.Nome;
            tFantasia.Text = cli.Fantasia;
            tCNPJ.Text = cli.CNPJ;
            tIE.Text = cli.IE;
            // CEP is numeric, so a customer saved with no CEP, which GravarClick stores as 0,
            // shows "0" here.
            tCEP.Text = cli.CEP.ToString();
            tLogradouro.Text = cli.Logradouro;
            tNumero.Text = cli.Numero;
            tComplemento.Text = cli.Complemento;
            tBairro.Text = cli.Bairro;
            tCidade.Text = cli.Cidade;
            tUF.Text = cli.UF;
            tFone1.Text = cli.Fone1;
            tFone2.Text = cli.Fone2;
            tEMail.Text = cli.EMail;
            tPreco.Text = cli.Preco;
        }

        /// <summary>
        /// Fewer than 12 digits is a CPF, more a CNPJ; the number is valid when recomputing its
        /// check digits gives it back. A new customer may not repeat a document already stored.
        /// </summary>
        private void GravarClick(object sender, EventArgs e)
        {
            try
            {
                // The length test and the check-digit comparison both run on the cleaned value,
                // and it is that value, not the typed text, that is stored in CNPJ.
                string doc = publico.LimparNumeros(tCNPJ.Text.Trim());
                // A length of 11 or less takes the CPF branch and 12 or more the CNPJ branch, so
                // the length alone picks which check is applied.
                if (doc.Length < 12)
                {
                    // Passes only when recomputing the check digits reproduces the whole string;
                    // any difference stops the save before anything is written.
                    if (publico.CalcularDigCPF(doc) != doc)
                    {
                        Toast.MakeText(this, "CPF inválido...", ToastLength.Long).Show();
                        return;
                    }
                }
                else
                {
                    if (publico.CalcularDigCNPJ(doc) != doc)
                    {
                        Toast.MakeText(this, "CNPJ inválido...", ToastLength.Long).Show();
                        return;
                    }
                }
                // Only new customers are checked, and an empty document skips the lookup, so an
                // edited customer is never rejected for matching its own stored document.
                if (novo && doc != "" && db.ChecarCPF(doc))
                {
                    Toast.MakeText(this, "CPF/CNPJ já cadastrado...", ToastLength.Long).Show();
                    return;
                }
                string cep = publico.LimparNumeros(tCEP.Text.Trim());
                // An empty CEP becomes 0 because Convert.ToInt32 throws FormatException on an
                // empty string.
                if (cep == "") { cep = "0"; }
                cli.Nome = tNome.Text.Trim();
                cli.Fantasia = tFantasia.Text.Trim();
                cli.CNPJ = doc;
                cli.IE = tIE.Text.Trim();
                // A cleaned CEP too long for an int throws OverflowException, which is caught
                // below before any write.
                cli.CEP = Convert.ToInt32(cep);
                cli.Logradouro = tLogradouro.Text.Trim();
                cli.Numero = tNumero.Text.Trim();
                cli.Complemento = tComplemento.Text.Trim();
                cli.Bairro = tBairro.Text.Trim();
                cli.Cidade = tCidade.Text.Trim();
                cli.UF = tUF.Text.Trim();
                cli.Fone1 = tFone1.Text.Trim();
                cli.Fone2 = tFone2.Text.Trim();
                cli.EMail = tEMail.Text.Trim();
                cli.Preco = tPreco.Text.Trim();
                bool ok;
                if (novo)
                {
                    ok = db.IncluirCliente(cli);
                }
                else
                {
                    // Atual marks a server customer changed here, so the export sends it as an
                    // update (Novo <> 1 AND Atual = 1).
                    cli.Atual = true;
                    ok = db.AtualizarCliente(cli);
                }
                // On failure the screen stays open with the message, so the typed data is kept for
                // another try.
                if (!ok)
                {
                    tErro.Text = db.resultado;
                    return;
                }
                Finish();
            }
            catch (Exception err)
            {
                tErro.Text = "Gravar: " + err.Message;
            }
        }

        private void ExcluirClick(object sender, EventArgs e)
        {
            Android.App.AlertDialog.Builder alerta = new Android.App.AlertDialog.Builder(this);
            alerta.SetTitle("Excluir Cliente?");
            alerta.SetMessage("Isto irá apagar o cliente deste aparelho. Continuar?");
            // The negative handler does nothing itself; the dialog closes on the button press
            // anyway.
            alerta.SetNegativeButton("Não", (senderAlert, args) =>
            {
                return;
            });
            alerta.SetPositiveButton("Sim", (senderAlert, args) =>
            {
                // Runs only after "Sim", so the record is removed only once confirmed; a failure
                // keeps the screen open with the message.
                if (!db.ExcluirCliente(cli))
                {
                    tErro.Text = db.resultado;
                    return;
                }
                Finish();
            });
            Dialog dialog = alerta.Create();
            dialog.Show();
        }
    }
}
