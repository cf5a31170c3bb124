/*
 * Extends ICashReceiptHeader<TKey> with a bill-to name and address block, account numbers, a GL
 * header link and post date, nullable credit and debit values, and applied and remaining totals.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels
{
    public interface ICashReceiptHeaderViewModel<TKey> : ICashReceiptHeader<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        int AccountNumber { get; set; }
        string BankStatus { get; set; }
        string BillTo { get; set; }
        string BillToAddress1 { get; set; }
        string BillToAddress2 { get; set; }
        string BillToCity { get; set; }
        string BillToName { get; set; }
        string BillToState { get; set; }
        string BillToZipCode { get; set; }
        string CompanyName { get; set; }
        decimal? Credit { get; set; }
        decimal? Debit { get; set; }
        string Description { get; set; }
        /// <summary>
        /// GLAccountNumber is a nullable int while AccountNumber is not, so one can be missing and
        /// the other cannot.
        /// </summary>
        int? GLAccountNumber { get; set; }
        int GLHeaderID { get; set; }
        DateTime? PostDate { get; set; }
        /// <summary>
        /// Remaining and TotalApplied are both settable, and nothing here derives one from the
        /// other.
        /// </summary>
        decimal Remaining { get; set; }
        decimal TotalApplied { get; set; }
    }

}
