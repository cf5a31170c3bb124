/*
 * Shape of an AP header record. It holds supplier address and invoice data, amounts and dates, and
 * links to a payment term, a pay-to company and a PO header.
 */
using Talrenia.Common.Models;
namespace Talrenia.Accounting.Models;

public interface IAPHeader<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string Address1 { get; set; }
    string Address2 { get; set; }
    string AddUser { get; set; }
    decimal Amount1099 { get; set; }
    /// <summary>
    /// Status and type are plain strings, so nothing in this type limits them to a fixed set of
    /// values.
    /// </summary>
    string APHeaderStatusSys { get; set; }
    string APHeaderTypeSys { get; set; }
    decimal AppliedAmount { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    string City { get; set; }
    string CompanyName { get; set; }
    DateTime? CompletedDate { get; set; }
    string
        Country
    { get; set; }
    decimal DiscountableAmount { get; set; }
    decimal DiscountAmount { get; set; }
    DateTime? DiscountDate { get; set; }
    DateTime? DueDate { get; set; }
    TKey IDAPHeader { get; set; }
    decimal InvoiceAmount { get; set; }
    /// <summary>
    /// InvoiceDate is the only non-nullable date in this type; every other date may be null.
    /// </summary>
    DateTime InvoiceDate { get; set; }
    string InvoiceNumber { get; set; }
    /// <summary>
    /// PaymentTermID is required while PayToCompanyID and POHeaderID are nullable, so every header
    /// carries a payment term key but may lack the other two.
    /// </summary>
    TKey PaymentTermID { get; set; }
    TKey? PayToCompanyID { get; set; }
    TKey? POHeaderID { get; set; }
    string PrintableNote { get; set; }
    string Reference { get; set; }
    string State { get; set; }
    string ZipCode { get; set; }
}
