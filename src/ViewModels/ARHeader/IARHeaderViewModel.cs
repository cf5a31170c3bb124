/*
 * Extends IARHeader<TKey> and IAudit with settable text for number, type and status, bill-to and
 * ship-to strings, subtotal and open amounts, a receipt detail link and an email address.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.ARHeader
{
    public interface IARHeaderViewModel<TKey> : IARHeader<TKey>, IAudit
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
        /// CashReceiptDetailID is typed int, not TKey, so it does not follow the key type chosen
        /// for the header.
        /// </summary>
        int CashReceiptDetailID { get; set; }
        string EmailAddress { get; set; }
    }

}
