/*
 * Extends IPOHeader<TKey> with the PO number as text, type and status strings, PO-to and
 * receive-at pairs, a company number, subtotal and invoice total decimals, a receive button string
 * and an email address.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.POHeader
{
    public interface IPOHeaderViewModel<TKey> : IPOHeader<TKey> 
        where TKey : struct, IEquatable<TKey>
    {
        string PONumberString { get; set; }

        string Type { get; set; }

        string Status { get; set; }

        string POTo { get; set; }
        
        string POToName { get; set; }

        string ReceiveAt { get; set; }

        string ReceiveAtName { get; set; }

        decimal SubtotalAmount { get; set; }

        string CompanyNumber { get; set; }

        string ReceiveButton { get; set; }
        decimal InvoiceTotal { get; set; }
        string EmailAddress { get; set; }
    }
}
