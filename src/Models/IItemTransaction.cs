using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

/// <summary>
/// One stock movement of an item. TableName with RecordID names the source line and ParentID its
/// header; TemporaryGUID stages movements until an invoice claims them.
/// </summary>
public interface IItemTransaction<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    TKey? ARHeaderID { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey IDItemTransaction { get; set; }
    TKey? ItemLocationID { get; set; }
    TKey? ItemLotSerialID { get; set; }
    TKey ItemMasterID { get; set; }
    string ItemTransactionTypeSys { get; set; }
    TKey? ParentID { get; set; }
    decimal Quantity { get; set; }
    TKey RecordID { get; set; }
    string TableName { get; set; }
    Guid? TemporaryGUID { get; set; }
    decimal TransactionCost { get; set; }
    DateTime? TransactionDate { get; set; }
}
