/*
 * Runs one SQL statement from the text box against MeuDB and shows the outcome in tResultado.
 * ExecutarClick sends a statement that starts with SELECT to db.RetornarString. It shows that
 * value, or db.resultado when the call fails. Any other statement goes to db.ExecutarCMD, and only
 * its resultado is shown.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Content.PM;
using DaltaTro.Resources.DataHelper;

namespace DaltaTro
{
    /// <summary>
    /// Runs SQL typed by hand on the local database: a SELECT shows the value it returns, any
    /// other command shows the outcome (MeuDB.resultado).
    /// </summary>
    [Activity(Label = "Executar SQL", ScreenOrientation = ScreenOrientation.Portrait)]
    public class asql : Activity
    {
        MeuDB db = new MeuDB();
        TextView tvoltar;
        EditText tSql;
        Button bExecutar;
        TextView tResultado;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.asql);
            tvoltar = FindViewById<TextView>(Resource.Id.tvoltar);
            tvoltar.Click += (s, e) => {
                Finish();
            };
            tSql = FindViewById<EditText>(Resource.Id.EdSql);
            tResultado = FindViewById<TextView>(Resource.Id.tResSql);
            bExecutar = FindViewById<Button>(Resource.Id.bExecSql);
            bExecutar.Click += ExecutarClick;
        }

        private void ExecutarClick(object sender, EventArgs e)
        {
            try
            {
                string sql = tSql.Text.Trim();
                // A case-insensitive prefix match after Trim: "select" and "  Select" both count,
                // but a query that opens with WITH or with a comment goes down the command path.
                if (sql.ToUpper().StartsWith("SELECT"))
                {
                    string valor = db.RetornarString(sql);
                    if (db.resultado != "OK")
                    {
                        tResultado.Text = db.resultado;
                        return;
                    }
                    tResultado.Text = valor;
                }
                else
                {
                    db.ExecutarCMD(sql);
                    tResultado.Text = db.resultado;
                }
            }
            catch (Exception err)
            {
                tResultado.Text = "Executar: " + err.Message;
            }
        }
    }
}
