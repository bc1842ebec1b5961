/*
 * Defines the SQLite table that keeps xml and pdf strings for a sale's fiscal note. It also
 * defines a list adapter that shows LinhaNota summaries with sale number, client, date, value and
 * model.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Util;

namespace DaltaTro
{
    /// <summary>
    /// Tabela de notas fiscais relativas as vendas
    /// </summary>
    public class VendasNota
    {
        /// <summary>
        /// There is one row per IdVenda. The caller sets the key, so a second note with the same
        /// value is rejected.
        /// </summary>
        [PrimaryKey]
        public long IdVenda { get; set; }
        public int modelo { get; set; }
        public string xml { get; set; }
        public string pdf { get; set; }
    }

    public class LinhaNota
    {
        public long venda { get; set; }
        public long cliente { get; set; }
        public string nome { get; set; }
        public DateTime data { get; set; }
        public double valor { get; set; }
        /// <summary>
        /// This is text here, unlike the int modelo of VendasNota, and the adapter compares it
        /// after trimming.
        /// </summary>
        public string modelo { get; set; }
    }

    public class LinhaNotaRowAdapter : BaseAdapter<LinhaNota>
    {
        private readonly IList<LinhaNota> _items;
        private readonly Context _context;

        public LinhaNotaRowAdapter(Context context, IList<LinhaNota> items)
            : base()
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
            var item = _items[position];

            View view = convertView;
            if (view == null)
            {
                LayoutInflater inflater = LayoutInflater.FromContext(_context);
                view = inflater.Inflate(Resource.Layout.LinhaNotaRow, parent, false);
            }

            // The "000" format pads to at least three digits: 7 shows as 007, while 1234 stays
            // 1234.
            view.FindViewById<TextView>(Resource.Id.textNumVenda1).Text = item.venda.ToString("000");
            // nome and, further down, modelo are trimmed, so a null in either throws while the row
            // is drawn.
            view.FindViewById<TextView>(Resource.Id.txtNomeCli).Text = item.cliente.ToString("000") + "-" + item.nome.Trim();
            view.FindViewById<TextView>(Resource.Id.txtDataVenda).Text = item.data.ToString("dd/MM/yyyy");
            // Group and decimal separators come from the current culture: 1234.5 gives 1,234.50 in
            // an English culture and 1.234,50 in a Brazilian one.
            view.FindViewById<TextView>(Resource.Id.txtValor).Text = item.valor.ToString("###,##0.00");
            // Only "55" after trimming selects NFe; any other text, including blank, is labeled
            // NFCe (65).
            if (item.modelo.Trim() == "55")
            {
                view.FindViewById<TextView>(Resource.Id.txtModelo).Text = "NFe (55)";
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.txtModelo).Text = "NFCe (65)";
            }            

            return view;
        }

        public override int Count
        {
            get
            {
                try
                {
                    return _items.Count;
                }
                catch (Exception err)
                {
                    Console.WriteLine(err.Message);
                    return 0;
                }
            }
        }

        public override LinhaNota this[int position]
        {
            get { return _items[position]; }
        }
    }
}
