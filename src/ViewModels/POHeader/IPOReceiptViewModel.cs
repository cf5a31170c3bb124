/*
 * Extends IPODetail<TKey>, the same base as IPODetailViewModel, with location, store, bin, lot and
 * serial text, received, previous and open quantities, line and location numbers and item kind
 * flags.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.POHeader
{
    public interface IPOReceiptViewModel<TKey> : IPODetail<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        string LocationCode { get; set; }
        string Store { get; set; }
        string Bin { get; set; }
        string LotNumber { get; set; }
        string SerialNumber { get; set; }
        string LotSerialTypeSys { get; set; }

        string Item { get; set; }
        string UnitOfMeasure { get; set; }
        decimal ExtendedCost { get; set; }
        decimal ReceivedQuantity { get; set; }
        decimal PreviousQuantity { get; set; }
        string ReceiveButton { get; set; }
        decimal OpenQuantity { get; set; }
        int OrderLineNumber { get; set; }
        /// <summary>
        /// ItemLocationID is an int regardless of TKey.
        /// </summary>
        int ItemLocationID { get; set; }
        /// <summary>
        /// The lower-case is-flags are plain booleans; isReceived alone is nullable, so it has a
        /// third, unset state.
        /// </summary>
        bool isSerial { get; set; }
        bool isLot { get; set; }
        bool? isReceived { get; set; }
        bool isStocking { get; set; }

    }
}
