/*
 * Defines the stored product record, a row model that adds the ordered quantity and unit factor,
 * and an adapter that shows each product in a ProdRow layout. GetView fills the code, description,
 * unit and both prices. It then formats stock as whole units plus a count of fractional units when
 * fator is set, or as a plain decimal when it is not. Finally it shows the base64 image or clears
 * it. Any exception inside GetView is shown as a toast, and the partly filled row is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;



using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;


using Android.Graphics;
using Android.Provider;
using Android.Graphics.Drawables;

using SQLite;

namespace DaltaTro
{
    public class Produtos
    {
        /// <summary>
        /// The product code is the table key, so each code appears only once.
        /// </summary>
        [PrimaryKey]
        public long Produto { get; set; }
        public string Descricao { get; set; }
        public string Grupo { get; set; }
        public string Unidade { get; set; }
        public double Preco1 { get; set; }
        public double Preco2 { get; set; }
        public double Custo { get; set; }
        public bool Substituido { get; set; }
        public double Disponivel { get; set; }
        public string Imagem { get; set; }
        public string Image1 { get; set; }
        public string ncm { get; set; }
    }

    public class ProdRow
    {
        public string produto { get; set; }
        public string desc { get; set; }
        public string unid { get; set; }
        public double preco1 { get; set; }
        public double preco2 { get; set; }
        public string imagem { get; set; }
        public double disponivel { get; set; }

        /// <summary>
        /// The ordered quantity is shown with three decimals in the pedido field.
        /// </summary>
        public double qtde { get; set; }
        public string ualt { get; set; }
        /// <summary>
        /// This divides the fractional part of disponivel in GetView; zero selects the plain
        /// decimal stock display.
        /// </summary>
        public double fator { get; set; }

    }

    public class ProdRowAdapter : BaseAdapter<ProdRow>
    {


        readonly IList<ProdRow> _items;
        readonly Android.Content.Context _context;
        int _larg;

        public ProdRowAdapter(Android.Content.Context context, IList<ProdRow> items,int largura)
        {
            _items = items;
            _context = context;
            _larg = largura-20;
            

        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ProdRow Prods = _items[position];
            View view = convertView;
            Android.Graphics.Bitmap bm;

            // A new funcoes object is made for every row and is used only to turn the image string
            // into a bitmap.
            funcoes f = new funcoes();

            double parcial = 0;
            int vinteiro = 0;
            int vfracionario  = 0;
            

            //evitar chamadas de view desnecessárias.
            try
            {

                
                if (view == null)
                {
                    // na primeria vez que a linha é mostrada cria ela.
                    LayoutInflater Layout_inflater = LayoutInflater.FromContext(this._context);
           
                // "toda linha tem uma ListItem, isso que é consultado
                // este é o arquivo axml que contém as linhas
                // identificadas
               view = Layout_inflater.Inflate(Resource.Layout.ProdRow, parent, false);
                

                    





                }



            view.FindViewById<TextView>(Resource.Id.listitemname).Text = Prods.produto;
                view.FindViewById<TextView>(Resource.Id.desc).Text = Prods.desc;
                view.FindViewById<TextView>(Resource.Id.unids).Text = "Unid: " + Prods.unid ;
                view.FindViewById<TextView>(Resource.Id.prc_1).Text = "R$ V: " + Prods.preco1.ToString("0.00");
                view.FindViewById<TextView>(Resource.Id.prc_2).Text = "R$ A: " + Prods.preco2.ToString("0.00");

                // Splits stock into whole and fractional units. For example, disponivel 3.5 with
                // fator 0.1 gives vinteiro 3 and parcial 0.5 / 0.1 = 5, so the row shows "Estoque:
                // 3 / 5". The quotient is rounded by formatting with "0" and parsing the result
                // back to int.
                if (Prods.fator != 0)
                {

                    vinteiro = (int)Prods.disponivel;
                    parcial = (Prods.disponivel - (double)vinteiro);

                    parcial = parcial / Prods.fator;
                    vfracionario = int.Parse(parcial.ToString("0"));
                    
                    view.FindViewById<TextView>(Resource.Id.estoque).Text = "Estoque: " + vinteiro.ToString("0")  + " / " + vfracionario.ToString("0");


                }
                else
                {
                    // Without a factor, stock shows three decimals, for example 3.5 as 3.500 with
                    // the current culture's separator.
                    view.FindViewById<TextView>(Resource.Id.estoque).Text = "Estoque: " + Prods.disponivel.ToString("0.000");

                }


                view.FindViewById<TextView>(Resource.Id.pedido).Text = "Qtde.: " + Prods.qtde.ToString("0.000");

                // An empty or blank string clears the image so a recycled view does not keep the
                // previous product's picture. A null imagem throws here and ends in the catch
                // block.
                if (Prods.imagem.Trim() == "")
                {
                    view.FindViewById<ImageView>(Resource.Id.imagem2).SetImageBitmap(null);
                }
                else
                {
                    bm = f.B64ToImagem(Prods.imagem);

                    view.FindViewById<ImageView>(Resource.Id.imagem2).SetImageBitmap(bm);
                }


                System.GC.Collect();



                return view;

            }

            catch (System.Exception Error)
            {
                Toast.MakeText(_context, Error.Message, ToastLength.Long).Show();
                // The row goes back as far as it was filled; a null from GetView would make the
                // ListView throw.
                return view;
            }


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
        public override ProdRow this[int position]
        {
            get
            {

                return _items[position];
            }
        }

    }
}
