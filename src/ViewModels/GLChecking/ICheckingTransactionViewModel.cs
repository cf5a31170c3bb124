/*
 * Extends IGLChecking<TKey> with a transaction amount, deposit-or-withdrawal text, a reference and
 * a nullable date.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.GLChecking
{
    public interface ICheckingTransactionViewModel<TKey> : IGLChecking<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        decimal Amount { get; set; }
        string DepositWithdrawal { get; set; }
        /// <summary>
        /// GLCheckingID is typed TKey, matching the generic key parameter.
        /// </summary>
        TKey GLCheckingID { get; set; }
        string Reference { get; set; }
        DateTime? TransactionDate { get; set; }
    }

}
