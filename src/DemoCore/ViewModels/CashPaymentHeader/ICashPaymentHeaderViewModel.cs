/*
 * Extends the cash payment header contract with settable amounts, company and pay-to address text,
 * a status description, an optional void date and edit and validity flags, keyed by any equatable
 * value type.
 */
using System;
using Talrenia.Accounting.Models;

namespace DemoCore.ViewModels.CashPaymentHeader
{
    public interface ICashPaymentHeaderViewModel<TKey> : ICashPaymentHeader<TKey> where TKey : struct, IEquatable<TKey>
    {
        decimal ApprovedAmount { get; set; }
        string CompanyName { get; set; }
        string CompanyNumber { get; set; }
        decimal CreditsApplied { get; set; }
        string Description { get; set; }
        string GLAccountNumber { get; set; }
        bool IsEdit { get; set; }
        bool IsValid { get; set; }
        string PayToAddress1 { get; set; }
        string PayToAddress2 { get; set; }
        string PayToCity { get; set; }
        string PayToState { get; set; }
        string PayToZipCode { get; set; }
        decimal Prepayment { get; set; }
        string StatusDescription { get; set; }
        /// <summary>
        /// Nullable, so a header without a void date can hold null rather than a default date.
        /// </summary>
        DateTime? VoidDate { get; set; }

    }
}
