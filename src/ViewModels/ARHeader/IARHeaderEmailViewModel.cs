/*
 * Extends IARHeader<TKey> and IAudit with the same added members as IARHeaderViewModel plus a
 * Recipient string, for any equatable value-type key.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.ARHeader
{
    public interface IARHeaderEmailViewModel <TKey> : IARHeader<TKey>, IAudit
        where TKey : struct, IEquatable<TKey> 
    {
        string ARHeaderNumberString { get; set; }

        string ARHeaderType { get; set; }

        string ARHeaderStatus { get; set; }
        decimal SubtotalAmount { get; set; }

        string BillTo { get; set; }
        string BillToName { get; set; }

        string ShipTo { get; set; }
        string ShipToName { get; set; }

        string CompanyNumber { get; set; }
        bool ApplyTo { get; set; }
        decimal OpenAmount { get; set; }
        /// <summary>
        /// CashReceiptDetailID is an int regardless of TKey.
        /// </summary>
        int CashReceiptDetailID { get; set; }
        string EmailAddress { get; set; }
        /// <summary>
        /// Recipient is the one member here that IARHeaderViewModel lacks.
        /// </summary>
        string Recipient { get; set; }
    }

}
