using System;
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;
using SQLite;

namespace DaltaTro
{
    /// <summary>
    /// Payment wallet (cash, PIX, card, cheque, term...), the local copy of the server's
    /// carteiras table.
    /// </summary>
    public class Carteiras
    {
        /// <summary>
        /// Server code, not auto-incremented.
        /// </summary>
        [PrimaryKey]
        public long Carteira { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// Kind of wallet: VIS, PIX, CRD, CDB, CHQ, PRZ, CRP or VAL.
        /// </summary>
        public string Sigla { get; set; }
    }

    /// <summary>
    /// Binds the wallets to the CarteiraRow layout: description and kind.
    /// </summary>
    public class CarteiraRowAdapter : BaseAdapter<Carteiras>
    {
        readonly IList<Carteiras> _items;
        readonly Context _context;

        public CarteiraRowAdapter(Context context, IList<Carteiras> items)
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
            Carteiras item = _items[position];
            View view = convertView; //evitar chamadas de view desnecessárias.

            if (view == null)
            {
                view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.CarteiraRow, parent, false);
            }

            view.FindViewById<TextView>(Resource.Id.tv_desccarteira).Text = (item.Descricao ?? "").Trim();
            view.FindViewById<TextView>(Resource.Id.tv_siglacarteira).Text = (item.Sigla ?? "").Trim();

            return view;
        }

        public override int Count
        {
            get
            {
                // A null list shows as an empty list.
                try
                {
                    return _items.Count;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    return 0;
                }
            }
        }

        public override Carteiras this[int position]
        {
            get
            {
                return _items[position];
            }
        }
    }
}
