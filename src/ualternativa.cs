/*
 * Declares sqlite-net records for alternative units and barcodes, a quantity-check row, and a
 * conference record, plus the adapter that lists quantity-check rows. The adapter inflates
 * caixaentradaqtde_row only when no recycled view is given, writes the product and quantity text,
 * and colors the background by the conferido flag. Rows use their position as id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Views;
using Android.Widget;

using SQLite;
using MySql.Data.MySqlClient;

namespace DaltaTro
{
    public class ualternativa
    {
        /// <summary>
        /// The table is keyed by product, so each product has at most one alternative unit, each
        /// with its own retail price, wholesale price and factor.
        /// </summary>
        [PrimaryKey]
        public long produto { get; set; }
        public double varejo { get; set; }
        public double atacado { get; set; }
        public string sigla { get; set; }
        public double fator { get; set; }
    }

    public class codigobarras
    {
        /// <summary>
        /// The barcode string is the key, so one product can have several barcodes, but each
        /// barcode points to one product.
        /// </summary>
        [PrimaryKey]
        public string cbarra { get; set; }
        public long produto { get; set; }
    }

    public class listarqtdes
    {
        public string produto { get; set; }
        public string qtde { get; set; }
        /// <summary>
        /// This chooses the row background in the adapter: dark green when true.
        /// </summary>
        public bool conferido { get; set; }
    }


    public class listarqtdesRowAdapter : BaseAdapter<listarqtdes>
    {
        readonly IList<listarqtdes> _items;
        readonly Android.Content.Context _context;

        public listarqtdesRowAdapter(Android.Content.Context context, IList<listarqtdes> items)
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
            listarqtdes item = _items[position];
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
                    view = Layout_inflater.Inflate(Resource.Layout.caixaentradaqtde_row, parent, false);

                }

                //Use o nome das variávies que estão no layout axml
                view.FindViewById<TextView>(Resource.Id.rowdesc).Text = item.produto;
                view.FindViewById<TextView>(Resource.Id.rowqtde).Text = item.qtde;

                // Both branches set the color because views are recycled; without the else, a row
                // reused from a checked item would stay green.
                if (item.conferido == true)
                {
                    view.SetBackgroundColor(Android.Graphics.Color.DarkGreen);
                }else
                {
                    // The color is parsed from an ARGB hex string.
                    view.SetBackgroundColor(Android.Graphics.Color.ParseColor("#ff24242e"));
                }






            }

            catch (System.Exception Error)
            {
                // Any error while filling the row becomes a toast and a null return.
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
                    return (_items.Count);
                }


                catch (System.Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    return 0;
                }
            }
        }
        public override listarqtdes this[int position]
        {
            get
            {

                return _items[position];
            }
        }

    }






    public class conferencia
    {
        /// <summary>
        /// SQLite assigns id on insert. The remaining fields mirror ProdRow, except disponivel,
        /// which is a string here.
        /// </summary>
        [PrimaryKey,AutoIncrement]
        public long id { get; set; }
        public string produto { get; set; }
        public string desc { get; set; }
        public string unid { get; set; }
        public double preco1 { get; set; }
        public double preco2 { get; set; }
        public string disponivel { get; set; }

        public double qtde { get; set; }
        public string ualt { get; set; }
        public double fator { get; set; }

    }



}
