/*
 * Plain data record with an id, date, double amount, a carteira number, obs and modo texts and a
 * uid, without logic.
 */
using System;

namespace DaltaTro
{
    public class Recebimentos
    {
        public long id { get; set; }
        public DateTime data { get; set; }
        public double valor { get; set; }
        public long carteira { get; set; }
        public string obs { get; set; }
        public string modo { get; set; }
        public string uid { get; set; }

    }
}
