/*
 * Holds a purchase-order header as a flat set of settable properties implementing IPOHeader<TKey>,
 * with no logic of its own. Values come only from whoever sets them, and unset members keep their
 * defaults: null for strings and nullable dates, zero for decimals, and default(TKey) for ids.
 */
using System.ComponentModel.Design;
using System.Linq.Expressions;
using Talrenia.Common.Models;
using System;
using Talrenia.EmailNote.Helpers;

namespace Talrenia.Accounting.ViewModels.POHeader
{
    /// <summary>
    /// The attribute comes from the Talrenia.EmailNote.Helpers namespace and is applied to the
    /// class as a whole.
    /// </summary>
    [EmailViewModelAttribute]
    public class POHeaderEmailViewModel<TKey> : IPOHeader<TKey> where TKey : struct, IEquatable<TKey>
    {
        public string PONumberString { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Status and Type are strings separate from POHeaderStatusSys and POHeaderTypeSys, and
        /// nothing here keeps each pair in step.
        /// </summary>
        public string Status { get; set; }
        public string POTo { get; set; }
        public string POToName { get; set; }
        public string ReceiveAt { get; set; }
        public string ReceiveAtName { get; set; }
        public decimal SubtotalAmount { get; set; }
        public string CompanyNumber { get; set; }
        public string ReceiveButton { get; set; }
        public decimal InvoiceTotal { get; set; } 
        public string EmailAddress { get; set; }
        public string Recipient { get; set; }
        public DateTime? AcceptedDate { get; set; }
        public DateTime? AddDate { get; set; }
        public string AddUser { get; set; }
        public string BuyerCode { get; set; }
        public DateTime? ChangeDate { get; set; }
        public string ChangeUser { get; set; }
        public DateTime? CompletedDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string FOBCode { get; set; }
        public decimal FreightTotal { get; set; }
        public TKey IDPOHeader { get; set; }
        /// <summary>
        /// OrderDate is a non-nullable DateTime, so an order date that was never set reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime OrderDate { get; set; }
        public TKey PaymentTermID { get; set; }
        public string POHeaderStatusSys { get; set; }
        public string POHeaderTypeSys { get; set; }
        public string POToAddress1 { get; set; }
        public string POToAddress2 { get; set; }
        public string POToCity { get; set; }
        /// <summary>
        /// TKey? is Nullable&lt;TKey&gt;, which the struct constraint allows, so the company ids
        /// can be null while IDPOHeader and PaymentTermID cannot.
        /// </summary>
        public TKey? POToCompanyID { get; set; }
        public string POToCompanyName { get; set; }
        public string POToCountry { get; set; }
        public string POToState { get; set; }
        public string POToZipCode { get; set; }
        public string PrintableNote { get; set; }
        public DateTime? PrintDate { get; set; }
        public string ReceiveAtAddress1 { get; set; }
        public string ReceiveAtAddress2 { get; set; }
        public string ReceiveAtCity { get; set; }
        public TKey? ReceiveAtCompanyID { get; set; }
        public string ReceiveAtCompanyName { get; set; }
        public string ReceiveAtCountry { get; set; }
        public string ReceiveAtState { get; set; }
        public string ReceiveAtZipCode { get; set; }
        public string ShippingMethodCode { get; set; }
        public string SupplierOrderNumber { get; set; }
        public bool TaxExempt { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxTotal { get; set; }
        /// <summary>
        /// TotalAmount is not derived from SubtotalAmount, FreightTotal, TaxTotal or TaxRate, and
        /// every amount is stored exactly as assigned.
        /// </summary>
        public decimal TotalAmount { get; set; }
    }
}
