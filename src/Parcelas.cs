/*
 * Defines an installment (due date, amount, note) and an adapter that shows each one as a row of
 * the ParcelasRow layout. GetView reuses a recycled view when given one and always rewrites all
 * three text fields, so no value carries over from the row the view showed before. There is no try
 * block, so a failure in GetView propagates to the list view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;


namespace DaltaTro
{
    public class Parcelas
    {
        /// <summary>
        /// This is shown as day/month/four-digit year through the "dd/MM/yyyy" format.
        /// </summary>
        public DateTime vencto { get; set; }
        public double valor { get; set; }
        /// <summary>
        /// The note is trimmed before display, so a null note throws in GetView.
        /// </summary>
        public string obs { get; set; }

    }

    public class ParcelasRowAdapter : BaseAdapter<Parcelas>
    {


        readonly IList<Parcelas> _items;
        readonly Android.Content.Context _context;
        


        public ParcelasRowAdapter(Android.Content.Context context, IList<Parcelas> items)
        {
            _items = items;
            _context = context;

        }



        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            Parcelas Parcels = _items[position];
            View view = convertView; //evitar chamadas de view desnecessárias.


            if (view == null)
            {
                // na primeria vez que a linha é mostrada cria ela.
                LayoutInflater Layout_inflater = LayoutInflater.FromContext(this._context);

                // "toda linha tem uma ListItem, isso que é consultado
                // este é o arquivo axml que contém as linhas
                // identificadas
                view = Layout_inflater.Inflate(Resource.Layout.ParcelasRow, parent, false);




            }

            // The three fields go to myposition, listitemname and mylocal, in that order: the
            // date, the amount with two decimals, and the trimmed note.
            view.FindViewById<TextView>(Resource.Id.myposition).Text = Parcels.vencto.ToString("dd/MM/yyyy");
            view.FindViewById<TextView>(Resource.Id.listitemname).Text = Parcels.valor.ToString("0.00");
            view.FindViewById<TextView>(Resource.Id.mylocal).Text = Parcels.obs.Trim();


            return view;

        }

        public override int Count
        {
            get
            {
                try
                {
                    // Count catches the exception from a null list and returns zero.
                    return (_items.Count);
                }


                catch (System.Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    return 0;
                }
            }
        }
        public override Parcelas this[int position]
        {
            get
            {

                return _items[position];
            }
        }
    }
    
}
