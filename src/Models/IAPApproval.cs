/*
 * Shape of one approval row for a payable amount. It carries its own supplier, invoice number and
 * amounts, and may point at an AP header and a cash payment header through nullable keys.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IAPApproval<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    /// <summary>
    /// Both header links are nullable, so a row can exist with neither set; GLAccountID is not
    /// nullable and holds default(TKey) if never assigned.
    /// </summary>
    TKey? APHeaderID { get; set; }
    decimal ApprovedAmount { get; set; }
    TKey? CashPaymentHeaderID { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    decimal DiscountAmount { get; set; }
    DateTime? DiscountDate { get; set; }
    DateTime? DueDate { get; set; }
    TKey GLAccountID { get; set; }
    TKey IDAPApproval { get; set; }
    string InvoiceNumber { get; set; }
    decimal OpenAmount { get; set; }
    string Supplier { get; set; }
    string Type { get; set; }
}
