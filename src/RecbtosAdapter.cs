/*
 * Binds a list of VerRecbtos rows to an Android list view: RecbtosRowAdapter inflates the
 * rc_recbto layout, or reuses a recycled view, and fills four labels per position. It keeps the
 * caller's list reference, so changes to that list show after a refresh.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System;

namespace DaltaTro
{
    public class VerRecbtos
    {
        public long id { get; set; }
        public string cliente { get; set; }
        public DateTime data { get; set; }
        public Double valor { get; set; }
        public string uid { get; set; }

    }

    public class RecbtosRowAdapter : BaseAdapter<VerRecbtos>
    {
        private readonly IList<VerRecbtos> _items;
        private readonly Context _context;

        public RecbtosRowAdapter(Context context, IList<VerRecbtos> items) : base()
        {
            _items = items;
            _context = context;
        }

        /// <summary>
        /// Returns the position itself, not the record's id field.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            VerRecbtos item = _items[position];
            
            if (view == null) // no view to re-use, create new
            {
                view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.rc_recbto, parent, false);

            }
           
            // Pads to six digits, e.g. 42 shows as 000042; a null cliente would throw at Trim.
            view.FindViewById<TextView>(Resource.Id.lblcod).Text = item.id.ToString("000000");
            view.FindViewById<TextView>(Resource.Id.lblcliente).Text = item.cliente.Trim();
            view.FindViewById<TextView>(Resource.Id.lbldata).Text = item.data.ToString("dd/MM/yyyy");
            // Groups thousands and keeps two decimals, e.g. 1234.5 shows as 1,234.50, with
            // separators from the current culture.
            view.FindViewById<TextView>(Resource.Id.lblvalor).Text = item.valor.ToString("###,##0.00");
           
            return view;
        }

        public override int Count
        {
            get
            {
                // If reading the count throws, such as on a null list, the message is logged and
                // zero rows are reported.
                try
                {
                    return _items.Count;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);

                    return 0;
                }
            }
        }

        public override VerRecbtos this[int position]
        {
            get { return _items[position]; }
        }
    }
    
}
