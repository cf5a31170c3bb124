/*
 * Holds a flat copy of one sales order header, plus a recipient name and email address, for
 * building order emails. SendSOConfirmationEmail fills it with ReflectionCopy from a loaded
 * header. It then passes it to ReflectionCopyToDictionary to build the view bag for a Razor email
 * template. Most properties mirror the header fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Talrenia.Common.Models;
using Talrenia.EmailNote.Helpers;

namespace Talrenia.Accounting.ViewModels.SOHeader
{
    /// <summary>
    /// Marks the class as an email view model. Its properties are what the templates can read after
    /// the dictionary copy.
    /// </summary>
    [EmailViewModel]
    public class SOHeaderEmailViewModel<TKey, SODetailViewModel> : ISOHeader<TKey>, ISOHeaderEmailViewModel<TKey> where TKey : struct, IEquatable<TKey> where SODetailViewModel : class, ISODetailViewModel<TKey>
    {
        /// <summary>
        /// The number, type and status come as display strings. Their system counterparts are
        /// further down.
        /// </summary>
        public string SOHeaderNumberString { get; set; }
        public string SOHeaderType { get; set; }
        public string SOHeaderStatus { get; set; }
   

        public string BillTo { get; set; }
        public string BillToName { get; set; }

        public string ShipTo { get; set; }
        public string ShipToName { get; set; }

        public decimal SubtotalAmount { get; set; }
        public string TypeDescription { get; set; }

        public string CompanyNumber { get; set; }

        /// <summary>
        /// SalesRepEmail sets this after the reflection copy, replacing any copied value.
        /// PurchasingAgentEmail does not set it.
        /// </summary>
        public string EmailAddress { get; set; }
        /// <summary>
        /// Only SalesRepEmail fills this, with the rep's first and last names joined by a space,
        /// e.g. "Ana" and "Cole" give "Ana Cole".
        /// </summary>
        public string Recipient { get; set; }

        /// <summary>
        /// This key goes into the TableLink that ties a sent email to its SOHeader record.
        /// </summary>
        public TKey IDSOHeader { get; set; }
        public DateTime? AcceptedDate { get; set; }
        public string BillToAddress1 { get; set; }
        public string BillToAddress2 { get; set; }
        public string BillToCity { get; set; }
        /// <summary>
        /// It is nullable, because a header may have no bill-to company. PurchasingAgentEmail
        /// matches Contact.CompanyID against the header's copy of this value.
        /// </summary>
        public TKey? BillToCompanyID { get; set; }
        public string BillToCompanyName { get; set; }
        public string BillToCountry { get; set; }
        public string BillToState { get; set; }
        public string BillToZipCode { get; set; }
        public DateTime? CompletedDate { get; set; }
        public string CustomerPONumber { get; set; }

        public DateTime? DueDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string FOBCode { get; set; }
        public decimal FreightTotal { get; set; }
        public DateTime? OrderDate { get; set; }
        /// <summary>
        /// This key is not nullable, unlike the company and sales rep keys.
        /// </summary>
        public TKey PaymentTermID { get; set; }
        public string PrintableNote { get; set; }
        public DateTime? PrintDate { get; set; }
        public TKey? SalesRepID { get; set; }

        public string ShippingMethodCode { get; set; }
        public string ShipToAddress1 { get; set; }
        public string ShipToAddress2 { get; set; }
        public string ShipToCity { get; set; }
        public TKey? ShipToCompanyID { get; set; }
        public string ShipToCompanyName { get; set; }
        public string ShipToCountry { get; set; }
        public string ShipToState { get; set; }
        public string ShipToZipCode { get; set; }
        /// <summary>
        /// The system status and type sit beside the display strings SOHeaderStatus and
        /// SOHeaderType.
        /// </summary>
        public string SOHeaderStatusSys { get; set; }
        public string SOHeaderTypeSys { get; set; }
        public bool TaxExempt { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal TotalAmount { get; set; }

    }
}
