using System;
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;

namespace DaltaTro
{
    /// <summary>
    /// A paired Bluetooth device, as listed by aConfig for the printer picker. Kept in memory
    /// only (publico.Dispositivos).
    /// </summary>
    public class Conectados
    {
        public string Nome { get; set; }
        /// <summary>
        /// Bluetooth address, the value stored as the chosen printer.
        /// </summary>
        public string Endereco { get; set; }
    }

    /// <summary>
    /// Binds the paired devices to the ConectRow layout: name and address.
    /// </summary>
    public class ConectRowAdapter : BaseAdapter<Conectados>
    {
        readonly IList<Conectados> _items;
        readonly Context _context;
        int _larg;

        public ConectRowAdapter(Context context, IList<Conectados> items, int largura)
        {
            _items = items;
            _context = context;
            // Screen width in pixels, kept like ProdRowAdapter does; the row does not need it.
            _larg = largura;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Conectados item = _items[position];
            View view = convertView; //evitar chamadas de view desnecessárias.

            if (view == null)
            {
                view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.ConectRow, parent, false);
            }

            view.FindViewById<TextView>(Resource.Id.tv_nomedisp).Text = item.Nome;
            view.FindViewById<TextView>(Resource.Id.tv_enderecodisp).Text = item.Endereco;

            return view;
        }

        public override int Count
        {
            get
            {
                // publico.Dispositivos is null until aConfig lists the devices; that shows as an
                // empty list.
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

        public override Conectados this[int position]
        {
            get
            {
                return _items[position];
            }
        }
    }
}
