/*
 * Extends IItemLocation<TKey> with location, lot and serial text, an issue quantity and a
 * SelectLocation flag.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.ItemMaster
{
    public interface IItemLocationViewModel<TKey> : IItemLocation<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        string Location { get; set; }
        decimal IssueQuantity { get; set; }
        string Lot { get; set; }
        string Serial { get; set; }

        string LotSerialTypeSys { get; set; }
        /// <summary>
        /// ItemLotSerialID is TKey?, which the struct constraint allows, so unlike the other keys
        /// it can be left null.
        /// </summary>
        TKey? ItemLotSerialID { get; set; }
        string LotNumber { get; set; }
        string SerialNumber { get; set; }

        bool SelectLocation { get; set; }
    }

}
