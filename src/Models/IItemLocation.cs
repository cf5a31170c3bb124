/*
 * Quantity of one item at a location code, with store and bin strings and an active flag.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IItemLocation<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    string Bin { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey IDItemLocation { get; set; }
    /// <summary>
    /// ItemMasterID is required; lot and serial rows point back to a row here through
    /// ItemLocationID.
    /// </summary>
    TKey ItemMasterID { get; set; }
    string LocationCode { get; set; }
    decimal Quantity { get; set; }
    string Store { get; set; }
    bool Active { get; set; }
}
