/*
 * Declares a grid row with a clear flag, a nullable date, deposit and withdrawal amounts and text
 * fields; it extends no base interface, so TKey appears only in its two ID properties.
 */
using System;

namespace Talrenia.Accounting.ViewModels
{
    public interface IGLBankReconcileGridViewModel<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        bool Clear { get; set; }
        string CompanyName { get; set; }
        DateTime? Date { get; set; }
        string DepositBatch { get; set; }
        decimal Deposits { get; set; }
        string Description { get; set; }
        TKey IDGLBankReconcileGridViewModel { get; set; }
        TKey RecordID { get; set; }
        string Reference { get; set; }
        decimal Withdrawals { get; set; }
    }

}
