using System;
using SQLite;

namespace DaltaTro
{
    /// <summary>
    /// The seller's company branch, printed on receipts and contracts; imported from the
    /// server's filiais table.
    /// </summary>
    public class Empresa
    {
        /// <summary>
        /// Branch number (filial), not auto-incremented.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Fantasia { get; set; }
        /// <summary>
        /// Eight digits as text, e.g. "01001000".
        /// </summary>
        public string CEP { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string UF { get; set; }
        public string Fones { get; set; }
        public string CNPJ { get; set; }
        /// <summary>
        /// Logo image as base64.
        /// </summary>
        public string Logo { get; set; }
        /// <summary>
        /// IBGE code of the city.
        /// </summary>
        public long codibge { get; set; }
        /// <summary>
        /// Monthly interest rate on overdue accounts.
        /// </summary>
        public double juros { get; set; }
    }
}
