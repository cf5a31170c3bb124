/*
 * Header of a cash receipt. It holds amount, bank fee, bill-to company, GL account, receipt date,
 * deposit batch, status and type strings, and reconcile state.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface ICashReceiptHeader<TKey>
    where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    decimal Amount { get; set; }
    decimal BankFee { get; set; }
    TKey? BillToCompanyID { get; set; }
    string CashReceiptHeaderStatusSys { get; set; }
    string CashReceiptHeaderTypeSys { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    string DepositBatch { get; set; }
    TKey GLAccountID { get; set; }
    TKey? GLBankReconcileID { get; set; }
    TKey IDCashReceiptHeader { get; set; }
    DateTime? ReceiptDate { get; set; }
    /// <summary>
    /// Reconciled, ReconciledDate and GLBankReconcileID are independent fields that this type does
    /// not keep in step; for example, Reconciled can be true with ReconciledDate null.
    /// </summary>
    bool Reconciled { get; set; }
    DateTime? ReconciledDate { get; set; }
    string Reference { get; set; }
}
