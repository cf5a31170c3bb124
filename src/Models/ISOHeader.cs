/*
 * Describes a sales order header. It has bill-to and ship-to address sets, each made of an
 * optional company ID plus copied name and address text, along with dates, payment term, tax,
 * freight and totals.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

/// <summary>
/// Sales order header with bill-to and ship-to address sets, totals and status.
/// </summary>
public interface ISOHeader<TKey> where TKey : struct, IEquatable<TKey>
{
    TKey IDSOHeader { get; set; }
    DateTime? AcceptedDate { get; set; }
    string BillToAddress1 { get; set; }
    string BillToAddress2 { get; set; }
    string BillToCity { get; set; }
    /// <summary>
    /// The credit check matches this ID against the party's ID to find that party's orders.
    /// </summary>
    TKey? BillToCompanyID { get; set; }
    string BillToCompanyName { get; set; }
    string BillToCountry { get; set; }
    string BillToState { get; set; }
    string BillToZipCode { get; set; }
    DateTime? CompletedDate { get; set; }
    string CustomerPONumber { get; set; }
    DateTime? DueDate { get; set; }
    DateTime? ExpirationDate { get; set; }
    string FOBCode { get; set; }
    decimal FreightTotal { get; set; }
    DateTime? OrderDate { get; set; }
    /// <summary>
    /// A payment term is required, whereas the sales rep may be null.
    /// </summary>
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
    /// <summary>
    /// The credit check counts only orders with status "Accepted". The seeded status values are
    /// "Accepted", "Partial" and "Complete".
    /// </summary>
    string SOHeaderStatusSys { get; set; }
    /// <summary>
    /// Only the type "Sales Order" enters the credit check's totals; "Sales Return" is the other
    /// seeded type.
    /// </summary>
    string SOHeaderTypeSys { get; set; }
    bool TaxExempt { get; set; }
    decimal TaxRate { get; set; }
    decimal TaxTotal { get; set; }
    decimal TotalAmount { get; set; }
}
