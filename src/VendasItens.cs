/*
 * Defines the SQLite table of sale items and the list view pieces that show items as text.
 * VendasItensRow holds preformatted strings, and VendasItensRowAdapter turns a list of them into
 * one row view per position.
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
    /// Tabela de itens das vendas dos vendedores
    /// </summary>
    public class VendasItens
    {
        /// <summary>
        /// SQLite assigns IdItem on insert because of AutoIncrement, so callers need not set it.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long IdItem { get; set; }
        /// <summary>
        /// This is not a key here, so any number of items may carry the same IdVenda.
        /// </summary>
        public long IdVenda { get; set; }
        public long Produto { get; set; }
        public string Descricao { get; set; }
        public double Qtde { get; set; }
        public double Unitario { get; set; }
        public double Total { get; set; }
        public bool Troca { get; set; }
        public string Grade { get; set; }
        public string Compl { get; set; }
        public string uid { get; set; }
        public string unidade { get; set; }
        public double fator { get; set; }
    }

    public class VendasItensRow
    {
        /// <summary>
        /// Capturar o id do item
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// Capturar o produto do item
        /// </summary>
        public string produto { get; set; }
        /// <summary>
        /// Capturar a quantidade do item
        /// </summary>
        public string qtde { get; set; }
        /// <summary>
        /// Capturar o valor unitário do item
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// Capturar o valor total do item
        /// </summary>
        public string total { get; set; }
    }

    public class VendasItensRowAdapter : BaseAdapter<VendasItensRow>
    {

        /// <summary>
        /// Refers to the caller's list rather than a copy, so edits to that list show when the list
        /// view next reads it.
        /// </summary>
        private readonly IList<VendasItensRow> _items;
        private readonly Context _context;

        public VendasItensRowAdapter(Context context, IList<VendasItensRow> items)
            : base()
        {
            _items = items;
            _context = context;
        }

        /// <summary>
        /// The position doubles as the id, so an item's id changes when rows before it are removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];

            View view = convertView;
            // Inflates only when no recycled view is passed in.
            if (view == null)
            {
                LayoutInflater inflater = LayoutInflater.FromContext(_context);
                view = inflater.Inflate(Resource.Layout.VendasItensRow, parent, false);
            }

            view.FindViewById<TextView>(Resource.Id.tv_numitem).Text = item.id;
            view.FindViewById<TextView>(Resource.Id.tv_descitem).Text = item.produto;
            // Only joins the given strings: qtde "2", unit "3,50" and total "7,00" show as "2 *
            // 3,50 = 7,00". No multiplication is done, so the total shown is whatever the row
            // holds.
            view.FindViewById<TextView>(Resource.Id.tv_valoritem).Text = item.qtde + " * " + item.unit + " = " + item.total;

            return view;
        }

        public override int Count
        {
            get
            {
                try
                {
                    // A null list throws here, and the catch turns that into zero rows.
                    return _items.Count;
                }
                catch (Exception err)
                {
                    Console.WriteLine(err.Message);
                    return 0;
                }
            }
        }

        public override VendasItensRow this[int position]
        {
            get { return _items[position]; }
        }
    }
}
