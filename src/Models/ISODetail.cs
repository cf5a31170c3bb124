using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

/// <summary>
/// Sales order line. Its fields mirror the receivables line, which is copied from it when the
/// order is invoiced.
/// </summary>
public interface ISODetail<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    decimal DiscountedPrice { get; set; }
    TKey IDSODetail { get; set; }
    string ItemDescription { get; set; }
    TKey ItemMasterID { get; set; }
    int LineNumber { get; set; }
    DateTime? NeedBy { get; set; }
    string PickNote { get; set; }
    string PrintableNote { get; set; }
    decimal Quantity { get; set; }
    decimal RegularPrice { get; set; }
    string SODetailTypeSys { get; set; }
    TKey SOHeaderID { get; set; }
    bool TaxExempt { get; set; }
    decimal TaxRate { get; set; }
    decimal UnitCost { get; set; }
    string UnitOfMeasureCode { get; set; }
}
