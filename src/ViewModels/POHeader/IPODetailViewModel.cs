/*
 * Extends IPODetail<TKey> with item and unit text, an extended cost, received, invoiced and
 * invoice quantities, an invoice price, an InvoicePO flag and a receive button string.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.POHeader
{
    public interface IPODetailViewModel<TKey> : IPODetail<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        bool InvoicePO { get; set; }
        string Item { get; set; }
        string UnitOfMeasure { get; set; }
        decimal ExtendedCost { get; set; }
        decimal ReceivedQuantity { get; set; }
        /// <summary>
        /// InvoicedQuantity and InvoiceQuantity differ by one letter and are separate values.
        /// </summary>
        decimal InvoicedQuantity { get; set; }
        decimal InvoiceQuantity { get; set; }
        decimal InvoicePrice { get; set; }
        string ReceiveButton { get; set; }
    }
}
