/*
 * Extends IAPHeader<TKey> with settable flags, a pay-to name and address block, company numbers, a
 * subtotal, a type description and a void date, for any equatable value-type key.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.APHeader
{
    public interface IAPHeaderViewModel<TKey> : IAPHeader<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        bool Accepted { get; set; }
        /// <summary>
        /// ApprovedAmount is a string here, unlike the decimal SubtotalAmount, so any arithmetic on
        /// it needs parsing first.
        /// </summary>
        string ApprovedAmount { get; set; }
        string CompanyNumber { get; set; }
        bool Pay { get; set; }
        string PayToAddress1 { get; set; }
        string PayToAddress2 { get; set; }
        string PayToCity { get; set; }
        string PayToCompanyName { get; set; }
        string PayToCompanyNumber { get; set; }
        string PayToCountry { get; set; }
        string PayToName { get; set; }
        string PayToState { get; set; }
        string PayToZipCode { get; set; }
        decimal SubtotalAmount { get; set; }
        string TypeDescription { get; set; }
        /// <summary>
        /// VoidDate is nullable, so it can be left without a date.
        /// </summary>
        DateTime? VoidDate { get; set; }
    }
}
