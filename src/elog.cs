using System;
using SQLite;

namespace DaltaTro
{
    /// <summary>
    /// Local log of errors and events, one row per publico.gravarelog call.
    /// </summary>
    public class elog
    {
        /// <summary>
        /// Auto-incremented: rows are inserted with id 0 and numbered in order.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string hora { get; set; }
        public string modulo { get; set; }
        public string mensagem { get; set; }
        public string detalhes { get; set; }
    }
}
