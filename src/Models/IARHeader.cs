/*
 * Shape of an AR header. It holds bill-to and ship-to address blocks, each with an optional
 * company key, and invoice, due, print, accepted and void dates. It also holds freight, tax,
 * discount and document totals, plus links to a payment term, sales rep and SO header. Audit
 * members come from IAudit instead of being declared here as in the other model types.
 */
using Talrenia.Common.Models;
namespace Talrenia.Accounting.Models;

public interface IARHeader<TKey> : IAudit
    where TKey : struct, IEquatable<TKey>
{
    DateTime? AcceptedDate { get; set; }
    decimal AppliedAmount { get; set; }
    string ARHeaderStatusSys { get; set; }
    string ARHeaderTypeSys { get; set; }
    /// <summary>
    /// Each address is held as strings beside its nullable company key, so the two are stored
    /// independently and can disagree.
    /// </summary>
    string BillToAddress1 { get; set; }
    string BillToAddress2 { get; set; }
    string BillToCity { get; set; }
    TKey? BillToCompanyID { get; set; }
    string BillToCompanyName { get; set; }
    string BillToCountry { get; set; }
    string BillToState { get; set; }
    string BillToZipCode { get; set; }
    string CustomerPONumber { get; set; }
    decimal DiscountAmount { get; set; }
    DateTime? DueDate { get; set; }
    string FOBCode { get; set; }
    decimal FreightTotal { get; set; }
    TKey IDARHeader { get; set; }
    DateTime? InvoiceDate { get; set; }
    TKey PaymentTermID { get; set; }
    string PrintableNote { get; set; }
    DateTime? PrintDate { get; set; }
    TKey? SalesRepID { get; set; }
    string ShippingMethodCode { get; set; }
    string ShipToAddress1 { get; set; }
    string ShipToAddress2 { get; set; }
    string ShipToCity { get; set; }
    TKey? ShipToCompanyID { get; set; }
    string ShipToCompanyName { get; set; }
    string ShipToCountry { get; set; }
    string ShipToState { get; set; }
    string ShipToZipCode { get; set; }
    TKey? SOHeaderID { get; set; }
    bool TaxExempt { get; set; }
    decimal TaxRate { get; set; }
    decimal TaxTotal { get; set; }
    /// <summary>
    /// TotalAmount, TaxTotal, FreightTotal and DiscountAmount are separate stored values; this type
    /// derives none of them from the others.
    /// </summary>
    decimal TotalAmount { get; set; }
    DateTime? VoidDate { get; set; }
}
