/*
 * Defines the sqlite-net record for a product grade entry, a string-only row model for display,
 * and an adapter that feeds those rows to an Android list. The adapter keeps the list and context
 * it was given and reads them on every call. GetView inflates gradeproduto_row only when no
 * recycled view is passed, then writes Sigla and Descricao into it. Row ids are simply positions,
 * so they change if the list is reordered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Views;
using Android.Widget;
using SQLite;


using Android.Graphics;
using Android.Provider;
using Android.Graphics.Drawables;


namespace DaltaTro
{
    public class Grade
    {
        /// <summary>
        /// PrimaryKey makes Id the table key, so two Grade records with the same Id cannot both be
        /// stored.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }
        public long Produto { get; set; }
        public string Sigla { get; set; }
        public string Descricao { get; set; }
    }


    /// <summary>
    /// Id is a string here, unlike in Grade, and GetView shows only Sigla and Descricao.
    /// </summary>
    public class GradeRow
    {
        public string Id { get; set; }
        public string Sigla { get; set; }
        public string Descricao { get; set; }
    }

    public class GradeRowAdapter : BaseAdapter<GradeRow>
    {
        /// <summary>
        /// The list is held by reference, so changes the caller makes to it are seen on the next
        /// Count or GetView call.
        /// </summary>
        readonly IList<GradeRow> _items;
        readonly Android.Content.Context _context;

        public GradeRowAdapter(Android.Content.Context context, IList<GradeRow> items)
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
            // This is read outside the try, so an out-of-range position throws to the caller
            // instead of reaching the toast below.
            GradeRow gr = _items[position];
            View view = convertView; //evitar chamadas de view desnecessárias.
            

            try
            {


                if (view == null)
                {
                    // na primeria vez que a linha é mostrada cria ela.
                    LayoutInflater Layout_inflater = LayoutInflater.FromContext(this._context);

                    // "toda linha tem uma ListItem, isso que é consultado
                    // este é o arquivo axml que contém as linhas
                    // identificadas
                    view = Layout_inflater.Inflate(Resource.Layout.gradeproduto_row, parent, false);

                   




                }

                //Use o nome das variávies que estão no layout axml
                view.FindViewById<TextView>(Resource.Id.radiogrupos).Text = gr.Sigla;
                view.FindViewById<TextView>(Resource.Id.textogrupo1).Text = gr.Descricao;




            }

            catch (System.Exception Error)
            {
                // Any failure while inflating or filling the row is shown as a long toast, and the
                // method returns null instead of a view.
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
                    // A null list makes this throw; the catch logs the message to the console and
                    // reports zero rows.
                    return (_items.Count);
                }


                catch (System.Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    return 0;
                }
            }
        }
        public override GradeRow this[int position]
        {
            get
            {

                return _items[position];
            }
        }

    }




}
