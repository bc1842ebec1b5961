/*
 * Shows the grades for the product whose id is stored under the "produto" shared preference, and
 * hands the chosen one back through shared preferences. On start it blanks "gsigla" and "gdesc". A
 * caller that reads them after this screen closes therefore finds empty strings, unless a row was
 * tapped, in which case they hold that row's Sigla and Descricao.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using DaltaTro.Resources.DataHelper;

namespace DaltaTro
{
    [Activity(Label = "Selecionar Grade", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
    public class ASelGrade : Activity
    {
        DaltaTro.Resources.DataHelper.MeuDB db = new DaltaTro.Resources.DataHelper.MeuDB();
        //Controles
        ISharedPreferences config;
        ISharedPreferencesEditor editar;

        ListView lGrade;

        //Vars
        long produto;
        IList<Grade> grade;
        IList<GradeRow> lg;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.ASelGrade);

            lGrade = FindViewById<ListView>(Resource.Id.lvgrade);
            config = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);

            // A missing preference reads as product 0.
            produto = config.GetLong("produto", 0);

            lGrade.ItemClick += (s, e) =>
            {
                GradeClick(e.Position);
            };

            editar = config.Edit();
            editar.PutString("gsigla", "");
            editar.PutString("gdesc", "");
            editar.Apply();

            LerGrade();
        }

        private void GradeClick(int posicao)
        {
            //Gravar
            editar = config.Edit();
            editar.PutString("gsigla", lg[posicao].Sigla);
            editar.PutString("gdesc", lg[posicao].Descricao);
            editar.Apply();

            this.Finish();
        }

        /// <summary>
        /// Copies each Grade into a GradeRow, turning the numeric Id into text, and keeps the rows
        /// in lg. GradeClick relies on lg's order to map a tapped position back to a row. A null
        /// result from ListaGrade shows db.resultado instead. An empty result sets no adapter, so
        /// the list stays blank.
        /// </summary>
        private void LerGrade()
        {
            lg = new List<GradeRow>();

            try
            {
                grade = db.ListaGrade(produto);
                if (grade == null)
                {
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    return;
                }

                if (grade.Count > 0)
                {
                    for (int i = 0; i < grade.Count; i++)
                    {
                        GradeRow lg1 = new GradeRow();

                        lg1.Id = grade[i].Id.ToString();
                        lg1.Sigla = grade[i].Sigla;
                        lg1.Descricao = grade[i].Descricao;

                        lg.Add(lg1);
                    }

                    lGrade.Adapter = new GradeRowAdapter(this, lg);
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "LerGrade: " + ex.Message, ToastLength.Long).Show();
            }
        }
    }
}
