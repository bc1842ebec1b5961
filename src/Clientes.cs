using System;
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;
using SQLite;

namespace DaltaTro
{
    /// <summary>
    /// Customer, the local copy of the server's clientes table. Cliente is the server code, or
    /// a code from MeuDB.PrxCliente (99 000 000 and up) for a customer created on the device.
    /// </summary>
    public class Clientes
    {
        /// <summary>
        /// Not auto-incremented: the code always comes from the server or from PrxCliente.
        /// </summary>
        [PrimaryKey]
        public long Cliente { get; set; }
        public string Nome { get; set; }
        public string Fantasia { get; set; }
        /// <summary>
        /// CPF or CNPJ digits; fewer than 12 digits is a CPF.
        /// </summary>
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public int CEP { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string UF { get; set; }
        public string Fone1 { get; set; }
        public string Fone2 { get; set; }
        public string EMail { get; set; }
        /// <summary>
        /// Price tier of the customer; "V" is retail.
        /// </summary>
        public string Preco { get; set; }
        /// <summary>
        /// Payment term in days, e.g. "30/60/90".
        /// </summary>
        public string pagtos { get; set; }
        /// <summary>
        /// Created on the device and not yet sent to the server.
        /// </summary>
        public bool Novo { get; set; }
        /// <summary>
        /// Existing customer changed on the device, exported as an update.
        /// </summary>
        public bool Atual { get; set; }
    }

    /// <summary>
    /// Text already formatted by aClientes for one line of the customer list.
    /// </summary>
    public class ClienteRow
    {
        /// <summary>
        /// Customer code zero-padded to six digits, e.g. "000123".
        /// </summary>
        public string id { get; set; }
        public string nome { get; set; }
        public string fant { get; set; }
    }

    /// <summary>
    /// Binds the customer list to the ClienteRow layout: code, name and trade name.
    /// </summary>
    public class ClienteRowAdapter : BaseAdapter<ClienteRow>
    {
        readonly IList<ClienteRow> _items;
        readonly Context _context;

        public ClienteRowAdapter(Context context, IList<ClienteRow> items)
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
            ClienteRow item = _items[position];
            View view = convertView; //evitar chamadas de view desnecessárias.

            if (view == null)
            {
                view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.ClienteRow, parent, false);
            }

            view.FindViewById<TextView>(Resource.Id.tv_idcliente).Text = item.id;
            view.FindViewById<TextView>(Resource.Id.tv_nomecliente).Text = item.nome;
            view.FindViewById<TextView>(Resource.Id.tv_fantcliente).Text = item.fant;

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

        public override ClienteRow this[int position]
        {
            get
            {
                return _items[position];
            }
        }
    }
}
