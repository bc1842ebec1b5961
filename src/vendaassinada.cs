/*
 * Defines the SQLite table that keeps one Assinatura string per sale, keyed by the caller-set
 * IdVenda.
 */
using System;
using Android.Widget;
using Android.Content;
using SQLite;

namespace DaltaTro
{
    public class vendaassinada
    {
        #region Propriedades da venda
        [PrimaryKey]
        public Int64 IdVenda { get; set; }
        #endregion

        #region Assinatura do cliente
        public string Assinatura { get; set; }
        #endregion
    }
}
