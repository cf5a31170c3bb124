/*
 * Adds database-filled members to the work order item contract: an issue quantity, item text and
 * number fields, an item location code and an optional temporary Guid.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Talrenia.Accounting.Models;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.WorkOrderHeader
{
    //non default Key
    public interface IWorkOrderItemViewModel<TKey>
        : IWorkOrderItem<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        #region from db
        /// <summary>
        /// Decimal keeps fractional issue quantities exact rather than rounding them in binary
        /// floating point.
        /// </summary>
        public decimal IssueQuantity { get; set; }
        public string Item { get; set; }
        public string ItemDescription { get; set; }
        public string ItemLocationCode { get; set; }
        public string ItemNumber { get; set; }
        public Guid? TemporaryGUID { get; set; }
        #endregion
    }
}
