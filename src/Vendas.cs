/*
 * Defines the SQLite table of sales and the list view pieces that show sales as text. VendasRow
 * holds strings that are already formatted, and VendasRowAdapter gives a list view one row view
 * per position from a list of them.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Util;
using System;
using System.Collections.Generic;
using SQLite;

namespace DaltaTro
{
    /// <summary>
    /// Tabela de vendas dos vendedores
    /// </summary>
    public class Vendas
    {
        /// <summary>
        /// There is no AutoIncrement here, so the caller sets IdVenda, and inserting a value that
        /// already exists fails on the primary key.
        /// </summary>
        [PrimaryKey]
        public long IdVenda { get; set; }
        public DateTime Data { get; set; }
        public long Cliente { get; set; }
        public double VlrMerc { get; set; }
        public double VlrFrete { get; set; }
        public double VlrDesconto { get; set; }
        public double VlrTotal { get; set; }
        public string FormaPagto { get; set; }
        public string Obs { get; set; }
        public bool Troca { get; set; }
        public long Obra { get; set; }
        public string uid { get; set; }
        public string nota { get; set; }
        public long registro { get; set; }
    }


    public class VendasRow
    {
        /// <summary>
        /// Capturar o id da venda
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// Capturar o numex do cliente
        /// </summary>
        public string cliente { get; set; }
        /// <summary>
        /// Capturar a data da venda
        /// </summary>
        public string data { get; set; }
        /// <summary>
        /// Capturar o valor total da venda
        /// </summary>
        public string total { get; set; }
    }

    public class VendasRowAdapter : BaseAdapter<VendasRow>
    {

        private readonly IList<VendasRow> _items;
        private readonly Context _context;

        public VendasRowAdapter(Context context, IList<VendasRow> items)
            : base()
        {
            _items = items;
            _context = context;
        }

        /// <summary>
        /// Returns the position as the id, so ids shift when rows are inserted, removed or
        /// reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];

            View view = convertView;
            // A recycled view is reused as is. Only when none is offered is the layout inflated,
            // with attachToRoot false so the list view attaches it itself.
            if (view == null)
            {
                LayoutInflater inflater = LayoutInflater.FromContext(_context);
                view = inflater.Inflate(Resource.Layout.VendasRow, parent, false);
            }

            view.FindViewById<TextView>(Resource.Id.tv_numvenda).Text = item.id;
            view.FindViewById<TextView>(Resource.Id.tv_numcliente).Text = item.cliente;
            // Date and total appear exactly as stored in the row, joined by fixed labels with
            // three spaces between them.
            view.FindViewById<TextView>(Resource.Id.tv_datavendavalor).Text = "Data: " + item.data + "   Valor R$: " + item.total;

            return view;
        }

        public override int Count
        {
            get
            {
                try
                {
                    // If the list is null the access throws, and the catch logs the message and
                    // reports zero rows, so nothing is drawn.
                    return _items.Count;
                }
                catch (Exception err)
                {
                    Console.WriteLine(err.Message);
                    return 0;
                }
            }
        }

        public override VendasRow this[int position]
        {
            get { return _items[position]; }
        }
    }
}
