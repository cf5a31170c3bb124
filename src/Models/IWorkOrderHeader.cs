using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

/// <summary>
/// Work order for building a quantity of an item from its bill of materials, with the locations
/// its components are issued from and the finished item is received into.
/// </summary>
public interface IWorkOrderHeader<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? Accepted { get; set; }
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey IDWorkOrderHeader { get; set; }
    string IssueLocationCode { get; set; }
    TKey? ItemMasterID { get; set; }
    DateTime? NeedBy { get; set; }
    decimal Quantity { get; set; }
    string ReceiptBin { get; set; }
    string ReceiptLocationCode { get; set; }
    string ReceiptStore { get; set; }
    DateTime? StartDate { get; set; }
    string WorkOrderHeaderStatusSys { get; set; }
}
