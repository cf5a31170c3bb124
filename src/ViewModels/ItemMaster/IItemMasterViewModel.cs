/*
 * Extends IItemMaster<TKey> with item type and group text and decimal quantities on hand, on
 * purchase orders and on sales orders.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.ItemMaster
{
    public interface IItemMasterViewModel<TKey> : IItemMaster<TKey> 
        where TKey : struct, IEquatable<TKey>
    {
        string ItemType { get; set; }
        string ItemGroup { get; set; }
        /// <summary>
        /// QuantityOnHand and OnHand are separate settable decimals, and nothing here keeps them
        /// equal.
        /// </summary>
        decimal QuantityOnHand { get; set; }
        decimal OnPurchaseOrders { get; set; }
        decimal OnSalesOrders { get; set; }
        decimal OnHand { get; set; }
    }

}
