/*
 * Describes a purchase order header. It has two address sets, POTo and ReceiveAt, each made of an
 * optional company ID plus copied name and address text, along with dates, tax and amounts.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

/// <summary>
/// Purchase order header with supplier (PO to) and delivery (receive at) address sets.
/// </summary>
public interface IPOHeader<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AcceptedDate { get; set; }
    /// <summary>
    /// AccountingDbContext.StampAudit fills these four audit members by name when the record is
    /// saved.
    /// </summary>
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    string BuyerCode { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    DateTime? CompletedDate { get; set; }
    DateTime? ExpirationDate { get; set; }
    string FOBCode { get; set; }
    decimal FreightTotal { get; set; }
    TKey IDPOHeader { get; set; }
    /// <summary>
    /// OrderDate is required, while the other dates stay null until the order reaches that point.
    /// </summary>
    DateTime OrderDate { get; set; }
    /// <summary>
    /// A payment term is required, while either company ID may be null.
    /// </summary>
    TKey PaymentTermID { get; set; }
    /// <summary>
    /// The status and type are held as Sys text values rather than keys.
    /// </summary>
    string POHeaderStatusSys { get; set; }
    string POHeaderTypeSys { get; set; }
    string POToAddress1 { get; set; }
    string POToAddress2 { get; set; }
    string POToCity { get; set; }
    TKey? POToCompanyID { get; set; }
    string POToCompanyName { get; set; }
    string POToCountry { get; set; }
    string POToState { get; set; }
    string POToZipCode { get; set; }
    string PrintableNote { get; set; }
    DateTime? PrintDate { get; set; }
    string ReceiveAtAddress1 { get; set; }
    string ReceiveAtAddress2 { get; set; }
    string ReceiveAtCity { get; set; }
    TKey? ReceiveAtCompanyID { get; set; }
    string ReceiveAtCompanyName { get; set; }
    string ReceiveAtCountry { get; set; }
    string ReceiveAtState { get; set; }
    string ReceiveAtZipCode { get; set; }
    string ShippingMethodCode { get; set; }
    string SupplierOrderNumber { get; set; }
    bool TaxExempt { get; set; }
    decimal TaxRate { get; set; }
    decimal TaxTotal { get; set; }
    decimal TotalAmount { get; set; }
}
