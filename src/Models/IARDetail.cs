/*
 * One line of an AR header. It holds item, quantity, prices, cost, tax and notes, with an optional
 * link to an SO detail line.
 */
using Talrenia.Common.Models;
namespace Talrenia.Accounting.Models;

public interface IARDetail<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    string ARDetailTypeSys { get; set; }
    /// <summary>
    /// ARHeaderID and ItemMasterID are required keys, while SODetailID is nullable.
    /// </summary>
    TKey ARHeaderID { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    decimal DiscountedPrice { get; set; }
    TKey IDARDetail { get; set; }
    string ItemDescription { get; set; }
    TKey ItemMasterID { get; set; }
    /// <summary>
    /// LineNumber is a plain int, and nothing here enforces distinct or consecutive numbers within
    /// one header.
    /// </summary>
    int LineNumber { get; set; }
    DateTime? NeedBy { get; set; }
    string PickNote { get; set; }
    string PrintableNote { get; set; }
    decimal Quantity { get; set; }
    decimal RegularPrice { get; set; }
    TKey? SODetailID { get; set; }
    /// <summary>
    /// TaxExempt and TaxRate are stored separately, so a line can be marked exempt yet carry a
    /// non-zero rate; nothing here keeps them consistent.
    /// </summary>
    bool TaxExempt { get; set; }
    decimal TaxRate { get; set; }
    decimal UnitCost { get; set; }
    string UnitOfMeasureCode { get; set; }
}
