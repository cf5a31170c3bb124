/*
 * Extends ICashPaymentHeader<TKey> with decimal amounts, company and GL account text, a pay-to
 * address block, edit and validity flags, a status description and a nullable void date.
 */
using System;
using Talrenia.Common.Models;
namespace Talrenia.Accounting.ViewModels.CashPaymentHeader
{
    public interface ICashPaymentHeaderViewModel<TKey> : ICashPaymentHeader<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        decimal ApprovedAmount { get; set; }
        string CompanyName { get; set; }
        string CompanyNumber { get; set; }
        decimal CreditsApplied { get; set; }
        string Description { get; set; }
        string GLAccountNumber { get; set; }
        /// <summary>
        /// IsEdit and IsValid are plain settable flags, and the interface neither computes nor
        /// enforces them.
        /// </summary>
        bool IsEdit { get; set; }
        bool IsValid { get; set; }
        string PayToAddress1 { get; set; }
        string PayToAddress2 { get; set; }
        string PayToCity { get; set; }
        string PayToState { get; set; }
        string PayToZipCode { get; set; }
        decimal Prepayment { get; set; }
        string StatusDescription { get; set; }
        DateTime? VoidDate { get; set; }
    }
}
