/*
 * Extends IItemBOM<TKey> with ChildItemNum and ItemNumber strings, an item description and an int
 * sequence counter.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.ItemMaster
{
    public interface IItemBOMViewModel<TKey> : IItemBOM<TKey> 
        where TKey : struct, IEquatable<TKey>
    {
        string ChildItemNum { get; set; }

        string ItemDescription { get; set; }

        string ItemNumber { get; set; }

        int SequenceCounter { get; set; } 
    }
}
