/*
 * Extends ISOHeader<TKey> with number, type and status text, bill-to and ship-to strings, a
 * subtotal, a type description, a company number, an email address and a Recipient; unlike
 * ISOHeaderViewModel it has no TemporaryGUID or WorkFlowVM.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.SOHeader
{
    public interface ISOHeaderEmailViewModel<TKey>  : ISOHeader<TKey>
        where TKey : struct, IEquatable<TKey> 
    {
        string SOHeaderNumberString { get; set; }
        string SOHeaderType { get; set; }
        string SOHeaderStatus { get; set; }

        string BillTo { get; set; }
        string BillToName { get; set; }

        string ShipTo { get; set; }
        string ShipToName { get; set; }
        decimal SubtotalAmount { get; set; }
        string TypeDescription { get; set; }
        string CompanyNumber { get; set; }
        string EmailAddress { get; set; }
        string Recipient { get; set; }
    }

}
