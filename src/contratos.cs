/*
 * Defines the SQLite table of contracts, one row per contrato number. The key has no
 * AutoIncrement, so the caller assigns it, and a repeated number is rejected on insert.
 */
using System;
using SQLite;
using Android.Content;
using Android.Widget;
using Android.Util;

namespace DaltaTro
{
    public class contratos
    {
        [PrimaryKey]
        public Int64 contrato { get; set; }
        public string unica { get; set; }
        public Int64 pedido { get; set; }
        public DateTime data { get; set; }
        public Int64 contratante1 { get; set; }
        public Int64 contratante2 { get; set; }
        public Int64 obra { get; set; }
        public Double taxabomb { get; set; }
        public Double taxaunic { get; set; }
        public Double volumemin { get; set; }
        public Double taxamin { get; set; }
        public Double percfer { get; set; }
        public string test1nome { get; set; }
        public string test1cpf { get; set; }
        public string test2nome { get; set; }
        public string test2cpf { get; set; }

    }
}
