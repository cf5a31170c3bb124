/*
 * Shape of a settings record. It holds a company name and contact details, GL account keys named
 * for AR, AP, inventory, revenue, sales tax and other uses, and a few numeric limits and a posting
 * flag.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IApplicationDefault<TKey> where TKey : struct, IEquatable<TKey>
{
    /// <summary>
    /// Every GL account key in this type is nullable, so any of them may be unset and code reading
    /// one has to handle null.
    /// </summary>
    TKey? AccruedPayablesGLAccountID { get; set; }
    DateTime? AddDate { get; set; }
    string Address1 { get; set; }
    string Address2 { get; set; }
    string AddUser { get; set; }
    TKey? APCashGLAccountID { get; set; }
    TKey? APGLAccountID { get; set; }
    TKey? ARCashGLAccountID { get; set; }
    TKey? ARGLAccountID { get; set; }
    TKey? BankFeesGLAccountID { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    string City { get; set; }
    /// <summary>
    /// ClosingGraceDays and MaximumFuturePeriodPosting are plain ints with no range stated here;
    /// both are 0 when never assigned.
    /// </summary>
    int ClosingGraceDays { get; set; }
    TKey? COGSGLAccountID { get; set; }
    string CompanyName { get; set; }
    string Country { get; set; }
    TKey? CustomerPrepaymentGLAccountID { get; set; }
    TKey? CustomerShippingGLAccountID { get; set; }
    string FaxNumber { get; set; }
    TKey? FinanceChargeGLAccountID { get; set; }
    TKey IDApplicationDefault { get; set; }
    TKey? InventoryAdjustmentsGLAccountID { get; set; }
    TKey? InventoryClearingGLAccountID { get; set; }
    TKey? InventoryGLAccountID { get; set; }
    TKey? InventoryWIPGLAccountID { get; set; }
    TKey? InventoryWOVarianceGLAccountID { get; set; }
    int MaximumFuturePeriodPosting { get; set; }
    string PhoneNumber { get; set; }
    /// <summary>
    /// PostToGL is not tied to the account keys, so it can be true while those keys are still null.
    /// </summary>
    bool PostToGL { get; set; }
    TKey? PurchaseDiscountsGLAccountID { get; set; }
    TKey? PurchaseVarianceGLAccountID { get; set; }
    TKey? RetainedEarningsGLAccountID { get; set; }
    TKey? RevenueGLAccountID { get; set; }
    TKey? SalesDiscountGLAccountID { get; set; }
    TKey? SalesTaxExpenseGLAccountID { get; set; }
    TKey? SalesTaxPayableGLAccountID { get; set; }
    string State { get; set; }
    TKey? SupplierPrepaymentGLAccountID { get; set; }
    TKey? SupplierShippingGLAccountID { get; set; }
    string Website { get; set; }
    string ZipCode { get; set; }
}
