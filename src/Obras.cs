using System;
using SQLite;

namespace DaltaTro
{
    /// <summary>
    /// Job site of a customer, the local copy of the server's clientescc table. The address
    /// fields come from the XML the server keeps in its Obs column.
    /// </summary>
    public class Obras
    {
        /// <summary>
        /// Server id, or a code from MeuDB.PrxObra (99 000 000 and up) for a site created on the
        /// device. Not auto-incremented.
        /// </summary>
        [PrimaryKey]
        public long id { get; set; }
        public long cliente { get; set; }
        public string descricao { get; set; }
        public string endereco { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string cidade { get; set; }
        public string uf { get; set; }
        public string contrato { get; set; }
        public string pedido { get; set; }
        /// <summary>
        /// Created on the device and not yet sent to the server.
        /// </summary>
        public bool nova { get; set; }
    }
}
