/*
 * Bank details tied to one GL account: bank name, routing and account numbers, address, balance
 * and the next check number.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IGLChecking<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string Address1 { get; set; }
    string Address2 { get; set; }
    string AddUser { get; set; }
    decimal Balance { get; set; }
    string BankAccountNumber { get; set; }
    string BankName { get; set; }
    string BankRoutingNumber { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    string City { get; set; }
    TKey GLAccountID { get; set; }
    TKey IDGLChecking { get; set; }
    /// <summary>
    /// NextCheck is nullable, so a record can exist with no next number set, and this type does not
    /// advance it.
    /// </summary>
    int? NextCheck { get; set; }
    string State { get; set; }
    string ZipCode { get; set; }
}
