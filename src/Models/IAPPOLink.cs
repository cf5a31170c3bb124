/*
 * Joins an AP header to a PO detail line with the quantity invoiced against that line; both keys
 * are nullable, so either end may be absent.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IAPPOLink<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    TKey? APHeaderID { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey IDAPPOLink { get; set; }
    decimal InvoiceQuantity { get; set; }
    TKey? PODetailID { get; set; }
}
