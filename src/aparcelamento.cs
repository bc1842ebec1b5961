/*
 * Builds the installments for the amount in publico.vparcelar, using a Parcelas table that is
 * emptied and refilled on each generation. Installments come either from the client's term list in
 * publico.clipagtos or from the count, day gap and fixed day typed on screen. After writing them,
 * the screen restarts itself so OnCreate reloads the list, and the values used are kept in
 * publico.nparcelas, dparcelas and fparcelas. Gravar serializes the rows as XML into
 * publico.parcelas, which apagamentos reads on its request 2.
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
    [Activity(Label = "aparcelamento")]

    public class aparcelamento : Activity
    {
        TextView tvvalor;
        EditText etparcelas;
        EditText etdias;
        EditText etfixo;
        Button btgerar;
        Button btgravar;
        ListView lv;

        IList<Parcelas> lista;
        DaltaTro.Resources.DataHelper.MeuDB db = new DaltaTro.Resources.DataHelper.MeuDB();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.aparcelamento);

            try
            {
                publico.parcelas = "";

                tvvalor = FindViewById<TextView>(Resource.Id.textView3);
                etparcelas = FindViewById<EditText>(Resource.Id.blocoedit);
                etdias = FindViewById<EditText>(Resource.Id.blocoedit2);
                etfixo = FindViewById<EditText>(Resource.Id.blocoedit3);

                btgerar = FindViewById<Button>(Resource.Id.Button01);
                btgerar.Click += this.GerarParcelas;

                btgravar = FindViewById<Button>(Resource.Id.Button02);
                btgravar.Click += this.Gravar;

                lv = FindViewById<ListView>(Resource.Id.listView1);

                //Textos
                tvvalor.Text = publico.vparcelar.ToString("0.00");
                // The count, gap and fixed day start from the last generation's values.
                // apagamentos sets nparcelas to 0 before opening this screen.
                etparcelas.Text = publico.nparcelas.ToString();
                etdias.Text = publico.dparcelas.ToString();
                etfixo.Text = publico.fparcelas.ToString();

                lista = db.ListarParcelas();

                lv.Adapter = new ParcelasRowAdapter(this, lista);

                // The client's terms run automatically only while nparcelas is 0. GerarParcelas
                // sets it to the count before restarting, so the restarted screen does not
                // generate again.
                if (publico.clipagtos.Trim() != "" && publico.nparcelas == 0)
                {
                    EventArgs e = new EventArgs();

                    GerarParcelas(this, e);
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        //Gerar padrão
        private void GerarParcelas(object sender, EventArgs e)
        {
            // Each installment is the amount divided by n, rounded to two places, and the first
            // one also takes the rounding remainder. For example, 100.00 in 3 gives x = 33.33 and
            // r = 0.01, so the installments are 33.34, 33.33 and 33.33.
            double v;
            int n = 0;
            int d = 0;
            int f = 0;
            int i = 0;
            DateTime dt;
            DateTime dtw;
            double x;
            double r;
            Parcelas p = new Parcelas();

            try
            {
                //Apagar parcelas
                if (!db.ExecutarCMD("DELETE FROM Parcelas;"))
                {
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                    return;
                }

                v = publico.vparcelar;

                //Usar prazo do cliente
                if (publico.clipagtos.Trim() != "")
                {
                    // Client terms are day offsets from today. "30/60/90" gives three installments
                    // due in 30, 60 and 90 days. The count replaces the typed one, and d and f are
                    // stored as 0.
                    string[] s2 = publico.clipagtos.Split('/');
                    List<int> l = new List<int>();

                    for (i = 0; i < s2.Length; i++)
                    {
                        if (s2[i].Trim() != "")
                            l.Add(int.Parse(s2[i]));
                    }

                    //numero de parcelas
                    n = l.Count;

                    etparcelas.Text = n.ToString("0");

                    //vlr Parcelas
                    x = v / n;
                    x = double.Parse(x.ToString("0.00"));
                    r = v - (x * n);

                    dt = DateTime.Now;

                    p = new Parcelas();
                    for (i = 0; i < l.Count; i++)
                    {
                        p.vencto = dt.AddDays(l[i]);
                        p.valor = x + r;
                        p.obs = "";
                        // Zeroing r after the first row keeps the remainder on one installment
                        // only.
                        r = 0;

                        if (!db.IncluirParcela(p))
                        {
                            Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                            Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                            return;
                        }
                    }

                    publico.nparcelas = n;
                    publico.fparcelas = f;
                    publico.dparcelas = d;

                    Intent j = new Intent(this, typeof(aparcelamento));
                    j.AddFlags(ActivityFlags.NoAnimation);

                    this.Finish();
                    this.StartActivity(j);

                    return;
                }

                //Usar o padrão
                n = int.Parse(etparcelas.Text);
                d = int.Parse(etdias.Text);
                f = int.Parse(etfixo.Text);

                //vlr Parcelas
                x = v / n;
                x = double.Parse(x.ToString("0.00"));
                r = v - (x * n);

                dt = DateTime.Now;
                dtw = DateTime.Now;
                dt = dt.AddDays(d);
                if (dt.Month == DateTime.Now.Month && f != 0)
                {
                    dt = dt.AddDays(7);
                }

                //Gravar
                for (i = 1; i <= n; i++)
                {
                    dt = dtw.AddDays(d);
                    if (dt.Month == dtw.Month && f != 0)
                    {
                        dt = dt.AddDays(7);
                    }

                    if (f != 0)
                    {
                        // Pins the date to day f of the computed month, or to its last day when
                        // it lacks day f (e.g. 31 in April gives 30/04), whatever the culture.
                        dt = new DateTime(dt.Year, dt.Month, Math.Min(f, DateTime.DaysInMonth(dt.Year, dt.Month)));
                    }

                    p.vencto = dt;
                    p.valor = x + r;
                    p.obs = "";

                    if (!db.IncluirParcela(p))
                    {
                        Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                        Toast.MakeText(this, db.resultado, ToastLength.Long).Show();
                        return;
                    }
                    r = 0;

                    // The pinned date, not the unpinned one, is the base for the next step.
                    dtw = dt;
                }

                publico.nparcelas = n;
                publico.fparcelas = f;
                publico.dparcelas = d;

                Intent k = new Intent(this, typeof(aparcelamento));
                k.AddFlags(ActivityFlags.NoAnimation);

                this.Finish();
                this.StartActivity(k);
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        //Gravar e retornar
        private void Gravar(object sender, EventArgs e)
        {
            // Serializes the rows loaded in OnCreate, in list order, as <par> elements holding the
            // date as dd/MM/yyyy, the value in 0.00 format and the trimmed obs. apagamentos counts
            // these same <par> elements when it builds its summary.
            int i = 0;
            string s = "";
            
            try
            {
                s = "<parcelas>";
                for (i = 0; i < lista.Count; i++)
                {
                    s = s + "<par><vencto>" + lista[i].vencto.ToString("dd/MM/yyyy") + "</vencto>";
                    s = s + "<valor>" + lista[i].valor.ToString("0.00") + "</valor>";
                    s = s + "<obs>" + lista[i].obs.Trim() + "</obs></par>";
                }
                s = s + "</parcelas>";

                publico.parcelas = s;
                GC.Collect();
                this.Finish();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }
    }
}
