using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

/// <summary>
/// Purchase order line: an item, its ordered quantity and unit cost.
/// </summary>
public interface IPODetail<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    decimal Cost { get; set; }
    TKey IDPODetail { get; set; }
    TKey ItemMasterID { get; set; }
    int LineNumber { get; set; }
    string PODetailTypeSys { get; set; }
    TKey POHeaderID { get; set; }
    decimal Quantity { get; set; }
    bool TaxExempt { get; set; }
}
