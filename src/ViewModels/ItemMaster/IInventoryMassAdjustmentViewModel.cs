/*
 * Extends IItemMaster<TKey> with a field name and nullable old and new decimal values, so either
 * side can be absent.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.ItemMaster
{
    public interface IInventoryMassAdjustmentViewModel<TKey> : IItemMaster<TKey> 
        where TKey : struct, IEquatable<TKey>
    {
        string Field { get; set; }
        decimal? NewValue { get; set; }
        decimal? OldValue { get; set; }
    }
}
