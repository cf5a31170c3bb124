/*
 * Extends IGLBankReconcile<TKey> with account text and four decimal reconcile figures: starting
 * and ending balances and cleared deposits and withdrawals.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels
{
    public interface IGLBankReconcileViewModel<TKey> : IGLBankReconcile<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        string Description { get; set; }
        string GLAccountNumber { get; set; }
        decimal ReconcileClearedDeposits { get; set; }
        decimal ReconcileClearedWithdrawals { get; set; }
        decimal ReconcileEndingBalance { get; set; }
        decimal ReconcileStartingBalance { get; set; }
    }

}
