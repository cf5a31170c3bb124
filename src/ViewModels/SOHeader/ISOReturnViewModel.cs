/*
 * Adds return-line members to the sales order detail contract for an equatable value-type key:
 * three decimal quantities, plus strings for location, store, bin, lot, serial number, unit of
 * measure and lot/serial type.
 */
using System;
using System.Linq.Expressions;
using Talrenia.Accounting.Models;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.SOHeader
{
    public interface ISOReturnViewModel<TKey>
         : ISODetail<TKey>
        where TKey : struct, IEquatable<TKey>
    {
       
        /// <summary>
        /// Decimal keeps fractional quantities exact in base ten; the interface sets no rule
        /// linking the open, received and previous amounts.
        /// </summary>
        public decimal OpenQuantity { get; set; }
        public decimal ReceivedQuantity { get; set; }
        public decimal PreviousQuantity { get; set; }
        public string LocationCode { get; set; }
        public string Store { get; set; } 
        public string Bin { get; set; }
        public string LotNumber { get; set; }
        public string SerialNumber { get; set; }
        public string UnitOfMeasure { get; set; }
        public string LotSerialTypeSys { get; set; }

    }
}
