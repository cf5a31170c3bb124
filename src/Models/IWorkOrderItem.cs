using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

/// <summary>
/// Component line of a work order: the quantity needed and the quantity issued so far.
/// </summary>
public interface IWorkOrderItem<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey IDWorkOrderItem { get; set; }
    TKey ItemMasterID { get; set; }
    decimal QuantityIssued { get; set; }
    decimal QuantityNeeded { get; set; }
    TKey WorkOrderHeaderID { get; set; }
}
