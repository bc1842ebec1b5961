/*
 * Binds a list of group names to an Android list. GruposRow carries one string, and
 * GruposRowAdapter inflates grupoprodutos_row for rows that have no recycled view and writes the
 * name into its radiogrupos field. The adapter reads the caller's list directly for Count, the
 * indexer and GetView, and uses each row's position as its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Widget;
using Android.Views;
using Android.Media;

using SQLite;

using DaltaTro.Resources.DataHelper;

namespace DaltaTro
{
    public class GruposRow
    {
        
        /// <summary>
        /// This is the row's only property, and it is written unchanged into the row's text view.
        /// </summary>
        public string Grupo { get; set; }
    }

    public class GruposRowAdapter : BaseAdapter<GruposRow>
    {
        readonly IList<GruposRow> _items;
        readonly Android.Content.Context _context;

        public GruposRowAdapter(Android.Content.Context context, IList<GruposRow> items)
        {
            _items = items;
            _context = context;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView,ViewGroup parent)
        {
            // This is taken before the try, so a bad position throws out of GetView rather than
            // being caught.
            GruposRow grupo = _items[position];
            View view = convertView; //evitar chamadas de view desnecessárias.
            

            try
            {


                // A recycled view already has the layout, so only the text is rewritten; no stale
                // name remains because every call sets it.
                if (view == null)
                {
                    // na primeria vez que a linha é mostrada cria ela.
                    LayoutInflater Layout_inflater = LayoutInflater.FromContext(this._context);

                    // "toda linha tem uma ListItem, isso que é consultado
                    // este é o arquivo axml que contém as linhas
                    // identificadas
                    view = Layout_inflater.Inflate(Resource.Layout.grupoprodutos_row, parent, false);

                    

                    



                }

                //Use o nome das variávies que estão no layout axml
                view.FindViewById<TextView>(Resource.Id.radiogrupos).Text = grupo.Grupo;
               



            }

            catch (System.Exception Error)
            {
                // Errors from inflating or filling the row end in a toast and a null return.
                Toast.MakeText(_context, Error.Message, ToastLength.Long).Show();
                
                return null;
            }

            return view;

        }

        public override int Count
        {
            get
            {
                try
                {
                    // When the list is null this returns zero instead of throwing, after writing
                    // the message to the console.
                    return (_items.Count);
                }


                catch (System.Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    return 0;
                }
            }
        }
        public override GruposRow this[int position]
        {
            get
            {

                return _items[position];
            }
        }

    }

}
