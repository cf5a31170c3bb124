/*
 * Links a parent item to a child item with a quantity and a sequence, one row per component.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IItemBOM<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey ChildItemMasterID { get; set; }
    TKey IDItemBOM { get; set; }
    TKey ParentItemMasterID { get; set; }
    /// <summary>
    /// Quantity is a decimal, so fractional component amounts can be stored.
    /// </summary>
    decimal Quantity { get; set; }
    int Sequence { get; set; }
}
