using System;
using System.IO;
using Android.Host;

namespace DaltaTro.Tests
{
  /// <summary>
  /// Each test starts from an empty device: no database, no preferences, no printed files. The
  /// test command runs with HOME pointing at a folder of its own, the app's data folder.
  /// </summary>
  public abstract class Teste
  {
    protected static readonly string Dados = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

    protected Teste()
    {
      if (!Dados.Contains("daltatro-teste"))
        throw new InvalidOperationException("Os testes rodam com HOME numa pasta daltatro-teste (scripts/test.sh).");
      foreach (string f in Directory.GetFiles(Dados))
        File.Delete(f);
      if (Directory.Exists(Path.Combine(Dados, "PDF")))
        Directory.Delete(Path.Combine(Dados, "PDF"), true);
      Device.ClearLog();
      publico.nomebd = "";
      serv.servidor = "";
      publico.apiready = false;
      new Resources.DataHelper.MeuDB().CriarDB();
    }

    /// <summary>Runs console commands, one a line, as typed at the device.</summary>
    protected static void Rodar(params string[] comandos)
    {
      foreach (string c in comandos)
        Device.Run(c);
    }

    protected static string Tela => Device.Screen();
  }
}
