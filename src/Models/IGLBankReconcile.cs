/*
 * One reconcile record for a GL account over a date range. It holds bank starting, ending,
 * cleared-deposit and cleared-withdrawal figures, and cleared and closed amounts.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IGLBankReconcile<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    decimal BankClearedDeposits { get; set; }
    decimal BankClearedWithdrawals { get; set; }
    /// <summary>
    /// All balances are stored separately; nothing here computes the ending balance from the
    /// starting balance and cleared amounts.
    /// </summary>
    decimal BankEndingBalance { get; set; }
    decimal BankStartingBalance { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    decimal ClearedAmount { get; set; }
    decimal ClosedAmount { get; set; }
    /// <summary>
    /// Both range dates are nullable, and no ordering between StartDate and EndDate is enforced
    /// here.
    /// </summary>
    DateTime? EndDate { get; set; }
    TKey GLAccountID { get; set; }
    TKey IDGLBankReconcile { get; set; }
    DateTime? StartDate { get; set; }
}
