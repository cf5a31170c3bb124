/*
 * Lot and serial detail under one item location row, carrying a lot number string, a serial number
 * string and a quantity.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IItemLotSerial<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey IDItemLotSerial { get; set; }
    /// <summary>
    /// ItemLocationID is required, so every row belongs to some location row.
    /// </summary>
    TKey ItemLocationID { get; set; }
    string LotNumber { get; set; }
    decimal Quantity { get; set; }
    string SerialNumber { get; set; }
}
