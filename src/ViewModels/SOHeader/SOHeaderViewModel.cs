/*
 * Holds a sales order header for editing and display. It has the same header fields as
 * SOHeaderEmailViewModel, without the Recipient field. It adds a list of detail lines, an optional
 * temporary GUID and the workflow state. TKey is the key type shared by all the IDs. It must be a
 * value type, so that the optional foreign keys can be written as TKey?.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Talrenia.Workflow.ViewModels;

namespace Talrenia.Accounting.ViewModels.SOHeader
{
    /// <summary>
    /// SODetailViewModel here is a generic type parameter, not a concrete class. It must be a
    /// reference type implementing ISODetailViewModel&lt;TKey&gt;, and it sets the element type of
    /// gridShippingDetail.
    /// </summary>
    public class SOHeaderViewModel<TKey, SODetailViewModel> : ISOHeaderViewModel<TKey, SODetailViewModel> where TKey : struct, IEquatable<TKey> where SODetailViewModel : class, ISODetailViewModel<TKey>
    {
        public string SOHeaderNumberString { get; set; }
        public string SOHeaderType { get; set; }
        public string SOHeaderStatus { get; set; }
   

        /// <summary>
        /// These fields hold the bill-to and ship-to parties as display strings. The separate
        /// address fields are listed further down.
        /// </summary>
        public string BillTo { get; set; }
        public string BillToName { get; set; }

        public string ShipTo { get; set; }
        public string ShipToName { get; set; }

        public decimal SubtotalAmount { get; set; }
        public string TypeDescription { get; set; }

        public string CompanyNumber { get; set; }

        /// <summary>
        /// This list holds the order's detail lines as instances of the type parameter. Nothing in
        /// this class creates it, so it stays null until a caller assigns it.
        /// </summary>
        public List<SODetailViewModel> gridShippingDetail { get; set; }
        /// <summary>
        /// This is an optional GUID that can stand apart from IDSOHeader. It stays null unless a
        /// caller sets it.
        /// </summary>
        public Guid? TemporaryGUID { get; set; }


        public string EmailAddress { get; set; }
        /// <summary>
        /// This holds the workflow state for the order, keyed by the same TKey type.
        /// </summary>
        public WorkFlowViewModel<TKey> WorkFlowVM { get; set; }

        /// <summary>
        /// The record's primary key is not nullable. BillToCompanyID, ShipToCompanyID and
        /// SalesRepID below are TKey? and may be absent.
        /// </summary>
        public TKey IDSOHeader { get; set; }
        public DateTime? AcceptedDate { get; set; }
        public string BillToAddress1 { get; set; }
        public string BillToAddress2 { get; set; }
        public string BillToCity { get; set; }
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
        /// <summary>
        /// The freight, tax, subtotal and total amounts are stored as decimal values. No total is
        /// computed from the others in this class.
        /// </summary>
        public decimal FreightTotal { get; set; }
        public DateTime? OrderDate { get; set; }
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
        public string SOHeaderStatusSys { get; set; }
        public string SOHeaderTypeSys { get; set; }
        public bool TaxExempt { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal TotalAmount { get; set; }


    }
}
