/*
 * Lists the receipts already taken and lets a long press cancel one after a yes/no dialog.
 * Cancelling updates the matching account in Contas, deletes the receipt from Recebimentos by uid
 * and restarts the screen to reload the list. An empty list closes the screen straight away.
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
    [Activity(Label = "Ver Recebimentos")]
    public class arecebimentos : Activity
    {
        //Vars
        IList<VerRecbtos> lista;
        ListView lv;
        DaltaTro.Resources.DataHelper.MeuDB db = new DaltaTro.Resources.DataHelper.MeuDB();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.arecebimentos);

            try
            {
                //Ler
                lista = db.RecbtosRealizados();

                // With nothing to show, the screen closes before any list is bound.
                if (lista.Count == 0)
                {
                    this.Finish();
                    return;
                }

                lv = FindViewById<ListView>(Resource.Id.listView1);
                lv.Adapter = new RecbtosRowAdapter(this, lista);
                lv.ItemLongClick += this.ListaLongClick;
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Only triggers a garbage collection; no result is read.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {

            GC.Collect();
        }

        //Cancelar
        private void ListaLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            // The Sim handler reads lista at the tapped position when it is pressed and passes
            // that row's account id, amount and uid to Cancelar. Não just closes the dialog.
            Android.App.AlertDialog.Builder alerta = new Android.App.AlertDialog.Builder(this);
            alerta.SetTitle("Cancelar Recebimento?");
            alerta.SetMessage("Isto irá cancelar o recebimento realizado. Continuar?");
            alerta.SetNegativeButton("Não", (senderAlert, args) =>
            {
                return;
            });

            alerta.SetPositiveButton("Sim", (senderAlert, args) =>
            {
                Cancelar(lista[e.Position].id, lista[e.Position].valor, lista[e.Position].uid);
                return;
            });

            Dialog dialog = alerta.Create();
            dialog.Show();
        }

        /// <summary>
        /// Cancelling takes the amount back off the account, reopens it as 'A', then deletes the
        /// receipt. If the delete fails, the account is put back as it was.
        /// </summary>
        private void Cancelar(long id, double valor, string uid)
        {
            string s = "";

            try
            {
                // The account is read before the update so its earlier VlrPago and Status are at
                // hand to write back.
                Contas conta = db.LocalizarUmaConta(id);
                //Cancelar valor em Contas
                s = "UPDATE Contas SET VlrPago = VlrPago - " +
                    valor.ToString("0.00").Replace(",", ".") +
                    ", Status = 'A' WHERE (Id = " + id.ToString() + ");";

                if (!db.ExecutarCMD(s))
                {
                    Toast.MakeText(this, "CT: " + db.resultado, ToastLength.Long).Show();
                    Toast.MakeText(this, "CT: " + db.resultado, ToastLength.Long).Show();
                    return;
                }

                //Apagar em Recebimentos
                s = "DELETE FROM Recebimentos WHERE (uid = '" + uid.Replace("'", "''") + "');";


                if (!db.ExecutarCMD(s))
                {
                    Toast.MakeText(this, "RC: " + db.resultado, ToastLength.Long).Show();
                    Toast.MakeText(this, "RC: " + db.resultado, ToastLength.Long).Show();
                    // The receipt stays, so its account goes back as it was and a later cancel
                    // takes the amount off only once.
                    db.con.Execute("UPDATE Contas SET VlrPago = ?, Status = ? WHERE (Id = ?);", conta.VlrPago, conta.Status, id);
                    return;
                }

                // Restarting rebuilds the list from the database; if no receipts remain, the new
                // screen closes itself.
                Intent i = new Intent(this, typeof(arecebimentos));
                i.AddFlags(ActivityFlags.NoAnimation);

                this.Finish();
                this.StartActivity(i);
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }
    }
}
