/*
 * Runs the launcher screen of a sales app. On start it creates the local database, loads saved
 * settings into the shared publico and serv state, picks the local or remote server address and
 * probes it, then shows any error next to the device id. Each button opens another activity, and
 * the Comunic screen is started for a result so the server address is read again when it closes.
 * Settings must be loaded before VerificarServico, because the probe reads serv.servidor.
 * tributacoes is a SQLite row type keyed by id, and funcoes holds small conversion helpers.
 */
using Android.App;
using Android.Content;
using DaltaTro.Resources.DataHelper;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using System;
using Android.Graphics;
using Android.Preferences;
using Android.Hardware.Display;
using Android.Views;
using System.Threading.Tasks;

using System.Xml.Serialization;
using Java.IO;
using Org.Json;
using Newtonsoft.Json;
using System.Net.Http;
using System.Data;
using Xamarin.Essentials;
using Android;

namespace DaltaTro
{
    /// <summary>
    /// Table row mapped through the SQLite attribute below, with id as the primary key; the other
    /// properties are stored as plain columns under the names they have here.
    /// </summary>
    public class tributacoes
    {
        [SQLite.PrimaryKeyAttribute]
        //-------------------------------------------------
        public int id { get; set; }
        public long produto { get; set; }
        public string operacao { get; set; }
        public string destino { get; set; }
        public string icmscst { get; set; }
        public double reducaobase { get; set; }
        public double aliquota { get; set; }
        public double streducaobase { get; set; }
        public double stmva { get; set; }
        public double staliquota { get; set; }
        public double fcp { get; set; }
        public double fcpst { get; set; }
        public double piscst { get; set; }
        public double pisaliquota { get; set; }
        public double pisunidade { get; set; }
        public double cofinscst { get; set; }
        public double cofinsaliquota { get; set; }
        public double cofinsunidade { get; set; }
        public double ipicst { get; set; }
        public double ipialiquota { get; set; }
        public string mensagem { get; set; }
        public string cfop { get; set; }
        public string beneficio { get; set; }
        public string motdeson { get; set; }
        public string ncmini { get; set; }
        public string ncmfim { get; set; }
        //-------------------------------------------------
    }

  //----------------------------------------------------------------------------
  class funcoes
  {
    /// <summary>
    /// Parses with the current culture, so "1,5" may pass or fail depending on the device locale;
    /// null, empty and whitespace-only text give false.
    /// </summary>
    public bool IsNumeric(string texto)
    {
      if (Double.TryParse(texto, out _))
         return true;
      else
         return false;
    }
    //---------------------------------------------------------------------------
    public Android.Graphics.Bitmap B64ToImagem(string b64)
    {
      // Any failure, including null or malformed text that FromBase64String rejects, ends in the
      // catch and returns null instead of throwing.
      try
      {
        byte[] decodedString = System.Convert.FromBase64String(b64);
        // Valid base64 whose bytes are not a decodable image still yields null here, since
        // DecodeByteArray returns null rather than throwing.
        var decode = BitmapFactory.DecodeByteArray(decodedString, 0, decodedString.Length);

        return decode;
      }
      catch (System.Exception ex)
      {
        return null;
      }
    }
    //---------------------------------------------------------------------------
    public Android.Graphics.Bitmap Redimensionar(Android.Graphics.Bitmap original, int largura)
    {
      try
      {
        int altura = original.Height;
        int larguraori = original.Width;

        float prop = larguraori / largura;

        return null;
      }
      catch (System.Exception ex)
      {
        return null;
      }

    }

  }
  //----------------------------------------------------------------------------
  [Activity(Label = "Janus Vendas", MainLauncher = true, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]
  public class MainActivity : Activity
  {
    /// <summary>
    /// config is read once in OnCreate and reused by the click handlers and OnActivityResult;
    /// editar is replaced by a fresh Edit() each time it is used.
    /// </summary>
    ISharedPreferences config;
    ISharedPreferencesEditor editar;
    Button bFim, bCli, bConfig, bComunic, bProdutos, bVendas, bVerVendas, bContas, bVerRecbtos;
    TextView tErro, tVersao;
    MeuDB db = new MeuDB();
    int largura;
    /// <summary>
    /// Read from the "catalogo" setting; decides whether ProdutoClick opens the group picker or the
    /// product list.
    /// </summary>
    bool UsarCatalogo;

    //-------------------------------------------------------------------------
    protected override void OnCreate(Bundle bundle)
    {
      try
      {
        base.OnCreate(bundle);
        SetContentView(Resource.Layout.Main);
        largura = this.Resources.DisplayMetrics.WidthPixels;

        bFim = FindViewById<Button>(Resource.Id.fim);
        bFim.Click += FimClick;
        bCli = FindViewById<Button>(Resource.Id.btncliente);
        bCli.Click += ClienteClick;
        bConfig = FindViewById<Button>(Resource.Id.btnconfig);
        bConfig.Click += ConfigClick;
        bComunic = FindViewById<Button>(Resource.Id.btncomunic);
        bComunic.Click += ComunicClick;
        bProdutos = FindViewById<Button>(Resource.Id.btnprodutos);
        bProdutos.Click += ProdutoClick;
        bVendas = FindViewById<Button>(Resource.Id.btnvendas);
        bVendas.Click += VendasClick;
        bVerVendas = FindViewById<Button>(Resource.Id.btnverven);
        bVerVendas.Click += VerVendas;
        bContas = FindViewById<Button>(Resource.Id.btncontas);
        bContas.Click += ContasReceber;
        bVerRecbtos = FindViewById<Button>(Resource.Id.btnverrec);
        bVerRecbtos.Click += RecebimentosClick;
                

        tErro = FindViewById<TextView>(Resource.Id.mErro);
        tVersao = FindViewById<TextView>(Resource.Id.tVersao);
        // Starts with the Local label; it is switched to Remoto below when the remote flag is set.
        tVersao.Text = "Versão " + publico.versao + " - Local";
        try
        {
          // A non-"OK" resultado or an exception is written to tErro and startup continues, so
          // later messages are appended to that text.
          this.db.CriarDB();
          if (this.db.resultado != "OK")
          {
            this.tErro.Text = this.db.resultado;

          }

        }
        catch (System.Exception ex)
        {
          this.tErro.Text = "Erro: " + ex.Message;
                    
        }

        config = PreferenceManager.GetDefaultSharedPreferences(this);

        UsarCatalogo = config.GetBoolean("catalogo", false);

        publico.t80mm = config.GetBoolean("80mm", false);
        publico.DispSelecionado = config.GetString("impressora", "");
        publico.patac = config.GetBoolean("preco", false);
        publico.remoto = config.GetBoolean("acesso", false);
        // The stored value is scaled by 1000 below, so the default of 30 becomes 30000.
        publico.espera = config.GetInt("espera", 30);
                
        publico.vendedor = config.GetLong("vendedor", 0);
        publico.envioauto = config.GetBoolean("automatico", false);
        publico.espera = publico.espera * 1000;
                
        publico.rota = config.GetLong("rota", 0);
        publico.filial = config.GetLong("filial", 1);
        // Both patac and usaratacado come from the same "preco" key, so they always hold the same
        // value after startup.
        publico.usaratacado = config.GetBoolean("preco", false);

        publico.nomebd = config.GetString("esquema", "");

        publico.liberapreco = config.GetBoolean("liberapreco", false);
        publico.liberacusto = config.GetBoolean("ligacusto", false);
        publico.pedirvencto = config.GetBoolean("pedirvencto", false);

        // Writes ligacusto back as false right after reading it, so a true value takes effect for
        // this launch only; liberapreco is written back unchanged.
        editar = config.Edit();
        editar.PutBoolean("ligacusto", false);
        editar.PutBoolean("liberapreco", publico.liberapreco);
        editar.Apply();

        // Chooses which saved address serv.servidor uses; this must happen before
        // VerificarServico, because the probe sends to serv.servidor.
        if (publico.remoto)
        {
          tVersao.Text = "Versão " + publico.versao + " - Remoto";
          serv.servidor = config.GetString("servremoto", "");
        }
        else
          serv.servidor = config.GetString("servidor", "");

        // apiready stays in publico for other screens to read; a false result also puts a warning
        // in tErro.
        publico.apiready = VerificarServico();
        if (!publico.apiready)
          tErro.Text = "ATENÇÃO: Servidor inacessível...";

        // Wait blocks the UI thread until the permission request call returns on the pool thread.
        Task.Run(() => { publico.requestBlePermissions(this, 1); }).Wait();

        // The device id follows whatever tErro held, so a database error or the unreachable
        // server warning set just before stays in view.
        tErro.Text = (tErro.Text + " " + publico.PegaIMEI(this)).Trim();
      }
      catch (System.Exception ex)
      {
        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
      }
    }
    //-------------------------------------------------------------------------

    bool VerificarServico()
    {
      // Stays false unless the API call finishes within the wait below.
      bool resultado = false;
      string comando = "";
      
      try
      {
        // An empty or whitespace-only address counts as unreachable without sending any request.
        if (serv.servidor.Trim() == "")
          return false;

        // The probe is a JSON object with tipo CONECTADO and an encoded dummy command.
        comando = "{ \"tipo\" : \"CONECTADO\", \"comando\" : \"" + publico.TextoTo64("nada") + "\" }";

        // Wait(4000) gives up after four seconds without cancelling the task; if the call has not
        // finished by then, resultado is still false and the server is reported unreachable.
        Task.Run(() => resultado = publico.AcessarApi(comando, this, 3).Result).Wait(4000);

        if (resultado)
        {
          // A successful call is accepted only when the reply message is exactly CONECTADO after
          // trimming; any other text is shown to the user and counts as failure.
          if (publico.dados.msg.Trim() != "CONECTADO")
          {
            Toast.MakeText(this, publico.dados.msg.Trim(), ToastLength.Long).Show();
            Toast.MakeText(this, publico.dados.msg.Trim(), ToastLength.Long).Show();
            Toast.MakeText(this, publico.dados.msg.Trim(), ToastLength.Long).Show();

            return false;
          }

          return true;
        }

        // A failed or timed-out call shows whatever publico.erro holds at this point.
        tErro.Text = publico.erro;
        return false;
      }
      catch (System.Exception ex)
      {
        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();

        return false;
      }
    }
    //-------------------------------------------------------------------------
    void FimClick(object sender, System.EventArgs e)
    {
      System.GC.Collect();
      // Closes this activity and any activities below it in the same task.
      FinishAffinity();
    }
    //-------------------------------------------------------------------------
    void VendasClick(object sender, System.EventArgs e)
    {
      
      editar = config.Edit();
      // Sets the stored "pedido" setting to 0 before aVendas opens, so that screen reads 0 there.
      editar.PutLong("pedido", 0);
      editar.Apply();

      System.GC.Collect();
      Intent sec = new Intent(this, typeof(aVendas));
      StartActivity(sec);
		}
    //-------------------------------------------------------------------------
    void ProdutoClick(object sender, System.EventArgs e)
    {
      
      System.GC.Collect();
      // Both branches below run with modoconsulta already set to "E".
      publico.modoconsulta = "E";

      if (UsarCatalogo)
      {
        Intent sec = new Intent(this, typeof(ASelGrupo));
        StartActivity(sec);
      }
      else
      {
        Intent sec = new Intent(this, typeof(aSelProdutos));
        StartActivity(sec);
      }
    }
    //-------------------------------------------------------------------------
    void ClienteClick(object sender, System.EventArgs e)
    {
      System.GC.Collect();
      Intent sec = new Intent(this, typeof(aClientes));
      StartActivity(sec);
    }
    //-------------------------------------------------------------------------
    void ConfigClick(object sender, System.EventArgs e)
    {
      System.GC.Collect();
      Intent sec = new Intent(this, typeof(aConfig));
      StartActivity(sec);
    }
    //-------------------------------------------------------------------------
    void ComunicClick(object sender, System.EventArgs e)
    {
      try
      {
        System.GC.Collect();
        Intent sec = new Intent(this, typeof(aComunic));
        // Request code 1 is what OnActivityResult checks before refreshing the server address.
        StartActivityForResult(sec, 1);
      }
      catch (System.Exception ex)
      { 
        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
      }
    }
    //-------------------------------------------------------------------------
    void VerVendas(object sender, System.EventArgs e)
    {
      System.GC.Collect();
      Intent sec = new Intent(this, typeof(AVerVendas));
      StartActivity(sec);
    }
    //-------------------------------------------------------------------------
    void ContasReceber(object sender, System.EventArgs e)
    {
      System.GC.Collect();
      Intent sec = new Intent(this, typeof(acontas));
      StartActivity(sec);
    }
    //-------------------------------------------------------------------------
    void RecebimentosClick(object sender, System.EventArgs e)
    {
      System.GC.Collect();
      Intent sec = new Intent(this, typeof(arecebimentos));
      StartActivity(sec);
    }
    //-------------------------------------------------------------------------

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
      System.GC.Collect();
      // Runs for any result code, including cancel, so the label and server address are refreshed
      // whenever aComunic closes; other request codes are ignored.
      if (requestCode == 1)
      {
        if (publico.remoto)
        {
          tVersao.Text = "Versão " + publico.versao + " - Remoto";
          serv.servidor = config.GetString("servremoto", "");

        }
        else
        {
          tVersao.Text = "Versão " + publico.versao + " - Local";
          serv.servidor = config.GetString("servidor", "");
        }
      }
    }
    //-------------------------------------------------------------------------
  }
}
