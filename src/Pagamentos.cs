/*
 * Holds payment entries and shows them in an Android list, one row per payment with its amount and
 * wallet name. For each row, GetView inflates PagtosRow if needed and writes valor with two
 * decimals. It then opens a new MeuDB and looks up the wallet by the payment's carteira code to
 * fill the name field. Unlike the other adapters, GetView has no try block, so errors from the
 * lookup or the view reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using SQLite;
using Xamarin.Essentials;


using Android.Bluetooth;
using Java.Util;
using Java.IO;
using Java.Lang;
using System.IO;


using System.Net;
using File = System.IO.File;
using String = System.String;
using DaltaTro.Resources.DataHelper;

using SignaturePad;

namespace DaltaTro
{
    public class Pagamentos
    {
        public long venda { get; set; }
        /// <summary>
        /// This code is passed to MeuDB.LocalizarUmaCarteira to find the wallet name shown in the
        /// row.
        /// </summary>
        public long carteira { get; set; }
        /// <summary>
        /// GetView shows this with the "0.00" format, for example 12.5 as 12.50, using the current
        /// culture's decimal separator.
        /// </summary>
        public double valor { get; set; }
        public string parcelas { get; set; }
        public String uid { get; set; }
    }
    public class PagtosRowAdapter : BaseAdapter<Pagamentos>
    {
        readonly IList<Pagamentos> _items;
        readonly Android.Content.Context _context;


        public PagtosRowAdapter(Android.Content.Context context, IList<Pagamentos> items)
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
            Pagamentos Pags = _items[position];
            View view = convertView; //evitar chamadas de view desnecessárias.
            Carteiras Carteira;

            // A new database object is created on every row draw, and it is the only source of the
            // wallet name.
            MeuDB db = new MeuDB();

            if (view == null)
            {
                // na primeria vez que a linha é mostrada cria ela.
                LayoutInflater Layout_inflater = LayoutInflater.FromContext(this._context);

                // "toda linha tem uma ListItem, isso que é consultado
                // este é o arquivo axml que contém as linhas
                // identificadas
                view = Layout_inflater.Inflate(Resource.Layout.PagtosRow, parent, false);




            }

            //Use o nome das variávies que estão no layout axml
            view.FindViewById<TextView>(Resource.Id.myposition).Text = Pags.valor.ToString("0.00");


            Carteira = db.LocalizarUmaCarteira(Pags.carteira);

            // When no wallet is found the name is set to empty; without this branch a recycled row
            // would keep the previous payment's wallet name.
            if(Carteira != null)
            {
                view.FindViewById<TextView>(Resource.Id.listitemname).Text = Carteira.Descricao.Trim() ;
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.listitemname).Text = "";
            }


            return view;

        }

        public override int Count
        {
            get
            {
                try
                {
                    // A null list is reported as zero rows after its message goes to the console.
                    return (_items.Count);
                }


                catch (System.Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    return 0;
                }
            }
        }
        public override Pagamentos this[int position]
        {
            get
            {

                return _items[position];
            }
        }


    }




}
