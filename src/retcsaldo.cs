/*
 * Holds a product's code, description, balance and unit factor as plain properties, with no table
 * attributes.
 */
using SQLite;

namespace DaltaTro
{
    public class retcsaldo
    {
        public long produto { get; set; }
        public string descricao { get; set; }
        public double saldo { get; set; }
        public double fator { get; set; }

    }
}
