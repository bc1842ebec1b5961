using System;
using SQLite;

namespace DaltaTro
{
    /// <summary>
    /// Open receivable of a customer, the local copy of the server's areceber rows with
    /// status 'A'.
    /// </summary>
    public class Contas
    {
        /// <summary>
        /// The server's Controle number, not auto-incremented.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }
        public long Cliente { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime Vencto { get; set; }
        public double VlrOriginal { get; set; }
        public double VlrSaldo { get; set; }
        /// <summary>
        /// Received on the device; the amount still open is VlrSaldo - VlrPago.
        /// </summary>
        public double VlrPago { get; set; }
        /// <summary>
        /// "A" while open.
        /// </summary>
        public string Status { get; set; }
        public long carteira { get; set; }
        /// <summary>
        /// Wallet the payment is received in, 0 until one is chosen.
        /// </summary>
        public long cartpagto { get; set; }
        /// <summary>
        /// Selected to be received.
        /// </summary>
        public bool receber { get; set; }
    }
}
