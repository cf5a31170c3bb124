/*
 * Header of a cash payment. It holds company, GL account, amount, payment and bank dates, status
 * and type strings, and an optional link to a bank reconcile record.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface ICashPaymentHeader<TKey>
    where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    decimal Amount { get; set; }
    DateTime? BankDate { get; set; }
    string CashPaymentHeaderStatusSys { get; set; }
    string CashPaymentHeaderTypeSys { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey CompanyID { get; set; }
    TKey GLAccountID { get; set; }
    /// <summary>
    /// GLBankReconcileID is nullable; a null value means no reconcile record is attached to this
    /// header.
    /// </summary>
    TKey? GLBankReconcileID { get; set; }
    TKey IDCashPaymentHeader { get; set; }
    DateTime?
        PaymentDate
    { get; set; }
    string Reference { get; set; }
}
