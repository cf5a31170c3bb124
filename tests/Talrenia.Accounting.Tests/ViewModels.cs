/*
 * Supplies concrete int-keyed view-model classes for the accounting library's generic view-model
 * interfaces, plus a logger that keeps errors in memory for tests to inspect. Most classes inherit
 * a stored record type such as GLHeader, ItemMaster or PODetail and add auto-properties.
 * GLDetailVM, GLBankReconcileGridVM and GLPeriodVM implement their interfaces directly and so
 * declare all their properties themselves. Apart from Logger, no class holds any logic. Every
 * value is whatever the caller or the library last assigned.
 */
using Talrenia.Accounting.ViewModels;
using Talrenia.Accounting.ViewModels.GLHeader;

namespace Talrenia.Accounting.Tests;

// The caller's own view models. Most extend the stored record with the screen fields.

public class GLHeaderVM : GLHeader, IGLHeaderViewModel<int>
{
    /// <summary>
    /// None of these four properties has an initializer, so the strings start as null and HasEdit
    /// starts as false until something assigns them.
    /// </summary>
    public string EditButton { get; set; }
    public bool HasEdit { get; set; }
    public string IDGLHeaderString { get; set; }
    public string StatusDescription { get; set; }
}

public class GLDetailVM : IGLDetailViewModel<int>
{
    /// <summary>
    /// The GLHeader reference and GLHeaderID are separate auto-properties, and nothing here keeps
    /// them in sync. A detail can point at one header object while holding another header's ID.
    /// </summary>
    public IGLHeader<int> GLHeader { get; set; }
    public DateTime? AddDate { get; set; }
    public string AddUser { get; set; }
    public decimal Amount { get; set; }
    public DateTime? ChangeDate { get; set; }
    public string ChangeUser { get; set; }
    public int GLAccountID { get; set; }
    public string GLDetailTypeSys { get; set; }
    public int GLHeaderID { get; set; }
    public int IDGLDetail { get; set; }
    public int AccountNumber { get; set; }
    /// <summary>
    /// Credit and Debit are non-nullable and start at 0, while CreditAmount and DebitAmount are
    /// nullable and start as null. Both pairs exist side by side, and no code copies one into the
    /// other.
    /// </summary>
    public decimal Credit { get; set; }
    public decimal? CreditAmount { get; set; }
    public decimal Debit { get; set; }
    public decimal? DebitAmount { get; set; }
    public string Description { get; set; }
    public string DetailTypeDescription { get; set; }
    public string EditButtonDetail { get; set; }
    public string GLAccountDescription { get; set; }
    public string GLAccountNumber { get; set; }
    public DateTime? PostDate { get; set; }
    public bool PreventEdit { get; set; }
}

public class GLAccountVM : GLAccount, IGLAccountViewModel<int>
{
    /// <summary>
    /// CurrentBalance is a plain stored decimal that starts at 0. Nothing in this class sums or
    /// recalculates it.
    /// </summary>
    public string Account { get; set; }
    public decimal CurrentBalance { get; set; }
}

public class GLDistributionDetailVM : GLDistributionDetail, IGLDistributionDetailViewModel<int>
{
    /// <summary>
    /// AccountNumber is an int and GLAccountNumber is a string. Each is set on its own, and neither
    /// is parsed from or formatted into the other.
    /// </summary>
    public int AccountNumber { get; set; }
    public string EditButtonDetail { get; set; }
    public string GLAccountDescription { get; set; }
    public string GLAccountNumber { get; set; }
}

public class GLBankReconcileVM : GLBankReconcile, IGLBankReconcileViewModel<int>
{
    /// <summary>
    /// The four Reconcile values are independent storage. This class never derives the ending
    /// balance from the starting balance, deposits and withdrawals, so tests must set each one they
    /// rely on.
    /// </summary>
    public string Description { get; set; }
    public string GLAccountNumber { get; set; }
    public decimal ReconcileClearedDeposits { get; set; }
    public decimal ReconcileClearedWithdrawals { get; set; }
    public decimal ReconcileEndingBalance { get; set; }
    public decimal ReconcileStartingBalance { get; set; }
}

public class GLBankReconcileGridVM : IGLBankReconcileGridViewModel<int>
{
    /// <summary>
    /// Deposits and Withdrawals are non-nullable and default to 0, so a row with neither set reads
    /// as zero on both sides. Clear defaults to false.
    /// </summary>
    public bool Clear { get; set; }
    public string CompanyName { get; set; }
    public DateTime? Date { get; set; }
    public string DepositBatch { get; set; }
    public decimal Deposits { get; set; }
    public string Description { get; set; }
    public int IDGLBankReconcileGridViewModel { get; set; }
    public int RecordID { get; set; }
    public string Reference { get; set; }
    public decimal Withdrawals { get; set; }
}

public class GLPeriodVM : IGLPeriod<int>
{
    /// <summary>
    /// This class implements the record interface IGLPeriod&lt;int&gt; rather than a view-model
    /// interface. FiscalPeriod and FiscalYear are strings and the dates are nullable, so a period
    /// can exist with no start or end date.
    /// </summary>
    public DateTime? AddDate { get; set; }
    public string AddUser { get; set; }
    public DateTime? ChangeDate { get; set; }
    public string ChangeUser { get; set; }
    public bool Closed { get; set; }
    public string Description { get; set; }
    public DateTime? EndDate { get; set; }
    public string FiscalPeriod { get; set; }
    public string FiscalYear { get; set; }
    public int IDGLPeriod { get; set; }
    public DateTime? StartDate { get; set; }
}

public class ItemMasterVM : ItemMaster, Talrenia.Accounting.ViewModels.ItemMaster.IItemMasterViewModel<int>
{
    /// <summary>
    /// The four quantity decimals default to 0. Nothing here computes OnHand from QuantityOnHand or
    /// the order quantities.
    /// </summary>
    public string ItemType { get; set; }
    public string ItemGroup { get; set; }
    public decimal QuantityOnHand { get; set; }
    public decimal OnPurchaseOrders { get; set; }
    public decimal OnSalesOrders { get; set; }
    public decimal OnHand { get; set; }
}

public class ItemLocationVM : ItemLocation, Talrenia.Accounting.ViewModels.ItemMaster.IItemLocationViewModel<int>
{
    /// <summary>
    /// The short Lot and Serial strings and the longer LotNumber and SerialNumber strings are
    /// independent properties. ItemLotSerialID is nullable, so a location with no lot or serial
    /// entry can leave it null instead of 0.
    /// </summary>
    public string Location { get; set; }
    public decimal IssueQuantity { get; set; }
    public string Lot { get; set; }
    public string Serial { get; set; }
    public string LotSerialTypeSys { get; set; }
    public int? ItemLotSerialID { get; set; }
    public string LotNumber { get; set; }
    public string SerialNumber { get; set; }
    public bool SelectLocation { get; set; }
}

public class ItemBOMVM : ItemBOM, Talrenia.Accounting.ViewModels.ItemMaster.IItemBOMViewModel<int>
{
    /// <summary>
    /// SequenceCounter is an ordinary int that starts at 0. This class never increments it.
    /// </summary>
    public string ChildItemNum { get; set; }
    public string ItemDescription { get; set; }
    public string ItemNumber { get; set; }
    public int SequenceCounter { get; set; }
}

public class MassAdjustmentVM : ItemMaster, Talrenia.Accounting.ViewModels.ItemMaster.IInventoryMassAdjustmentViewModel<int>
{
    /// <summary>
    /// This class inherits the ItemMaster record itself. OldValue and NewValue are nullable
    /// decimals, so an unset value stays distinguishable from an explicit 0.
    /// </summary>
    public string Field { get; set; }
    public decimal? NewValue { get; set; }
    public decimal? OldValue { get; set; }
}

public class WorkOrderHeaderVM : WorkOrderHeader, Talrenia.Accounting.ViewModels.WorkOrderHeader.IWorkOrderHeaderViewModel<int>
{
    /// <summary>
    /// TemporaryGUID is a nullable Guid that starts as null. No code here generates it.
    /// </summary>
    public string CompanyName { get; set; }
    public string CompanyNumber { get; set; }
    public string IssueLocation { get; set; }
    public string ItemDescription { get; set; }
    public string ItemNumber { get; set; }
    public string ReceiptLocation { get; set; }
    public string SalesOrderNumber { get; set; }
    public Guid? TemporaryGUID { get; set; }
    public string WorkOrderNumber { get; set; }
}

public class WorkOrderItemVM : WorkOrderItem, Talrenia.Accounting.ViewModels.WorkOrderHeader.IWorkOrderItemViewModel<int>
{
    /// <summary>
    /// This class also declares its own TemporaryGUID. No code in this file links it to the
    /// header's TemporaryGUID.
    /// </summary>
    public decimal IssueQuantity { get; set; }
    public string Item { get; set; }
    public string ItemDescription { get; set; }
    public string ItemLocationCode { get; set; }
    public string ItemNumber { get; set; }
    public Guid? TemporaryGUID { get; set; }
}

public class ARHeaderVM : ARHeader, Talrenia.Accounting.ViewModels.ARHeader.IARHeaderViewModel<int>
{
    /// <summary>
    /// OpenAmount and SubtotalAmount are stored values. Neither is derived from the detail lines in
    /// this class.
    /// </summary>
    public string ARHeaderNumberString { get; set; }
    public string ARHeaderType { get; set; }
    public string ARHeaderStatus { get; set; }
    public decimal SubtotalAmount { get; set; }
    public string BillTo { get; set; }
    public string BillToName { get; set; }
    public string ShipTo { get; set; }
    public string ShipToName { get; set; }
    public string CompanyNumber { get; set; }
    public bool ApplyTo { get; set; }
    public decimal OpenAmount { get; set; }
    public int CashReceiptDetailID { get; set; }
    public string EmailAddress { get; set; }
}

public class ARDetailVM : ARDetail, Talrenia.Accounting.ViewModels.ARHeader.IARDetailViewModel<int>
{
    /// <summary>
    /// Shipped is nullable and starts as null. ExtendedPrice is not computed from price and
    /// quantity here, so tests must assign it directly.
    /// </summary>
    public string Item { get; set; }
    public string UnitOfMeasure { get; set; }
    public decimal? Shipped { get; set; }
    public decimal ExtendedPrice { get; set; }
    public bool CanEdit { get; set; }
}

public class CashReceiptHeaderVM : CashReceiptHeader, ICashReceiptHeaderViewModel<int>
{
    /// <summary>
    /// AccountNumber is a non-nullable int that starts at 0, whereas GLAccountNumber is an int?
    /// that starts as null. Likewise, Credit and Debit here are nullable, unlike the GLDetailVM
    /// versions.
    /// </summary>
    public int AccountNumber { get; set; }
    public string BankStatus { get; set; }
    public string BillTo { get; set; }
    public string BillToAddress1 { get; set; }
    public string BillToAddress2 { get; set; }
    public string BillToCity { get; set; }
    public string BillToName { get; set; }
    public string BillToState { get; set; }
    public string BillToZipCode { get; set; }
    public string CompanyName { get; set; }
    public decimal? Credit { get; set; }
    public decimal? Debit { get; set; }
    public string Description { get; set; }
    public int? GLAccountNumber { get; set; }
    public int GLHeaderID { get; set; }
    public DateTime? PostDate { get; set; }
    public decimal Remaining { get; set; }
    public decimal TotalApplied { get; set; }
}

public class Logger : Talrenia.Common.Helpers.ILogger
{
    /// <summary>
    /// Errors is get-only with an initializer, so one List instance lives for the logger's whole
    /// lifetime. Tests can hold the reference and inspect it after the code under test runs.
    /// </summary>
    public List<Exception> Errors { get; } = new();
    /// <summary>
    /// LogError appends with no filtering. Exceptions keep their logging order, duplicates are
    /// stored once per call, and a null argument is stored as a null entry. List&lt;T&gt; is not
    /// synchronized, so concurrent callers share it without locking.
    /// </summary>
    public void LogError(Exception exception) => Errors.Add(exception);
}

public class POReceiptVM : PODetail, Talrenia.Accounting.ViewModels.POHeader.IPOReceiptViewModel<int>
{
    /// <summary>
    /// isSerial, isLot and isStocking default to false. isReceived is a nullable bool, so it can
    /// also remain null, meaning it was never set.
    /// </summary>
    public string LocationCode { get; set; }
    public string Store { get; set; }
    public string Bin { get; set; }
    public string LotNumber { get; set; }
    public string SerialNumber { get; set; }
    public string LotSerialTypeSys { get; set; }
    public string Item { get; set; }
    public string UnitOfMeasure { get; set; }
    public decimal ExtendedCost { get; set; }
    public decimal ReceivedQuantity { get; set; }
    public decimal PreviousQuantity { get; set; }
    public string ReceiveButton { get; set; }
    public decimal OpenQuantity { get; set; }
    public int OrderLineNumber { get; set; }
    public int ItemLocationID { get; set; }
    public bool isSerial { get; set; }
    public bool isLot { get; set; }
    public bool? isReceived { get; set; }
    public bool isStocking { get; set; }
}

public class APHeaderVM : APHeader, Talrenia.Accounting.ViewModels.APHeader.IAPHeaderViewModel<int>
{
    /// <summary>
    /// ApprovedAmount is a string here, whereas CashPaymentHeaderVM declares ApprovedAmount as a
    /// decimal. Values passed between the two need an explicit conversion.
    /// </summary>
    public bool Accepted { get; set; }
    public string ApprovedAmount { get; set; }
    public string CompanyNumber { get; set; }
    public bool Pay { get; set; }
    public string PayToAddress1 { get; set; }
    public string PayToAddress2 { get; set; }
    public string PayToCity { get; set; }
    public string PayToCompanyName { get; set; }
    public string PayToCompanyNumber { get; set; }
    public string PayToCountry { get; set; }
    public string PayToName { get; set; }
    public string PayToState { get; set; }
    public string PayToZipCode { get; set; }
    public decimal SubtotalAmount { get; set; }
    public string TypeDescription { get; set; }
    public DateTime? VoidDate { get; set; }
}

public class CashPaymentHeaderVM : CashPaymentHeader, Talrenia.Accounting.ViewModels.CashPaymentHeader.ICashPaymentHeaderViewModel<int>
{
    /// <summary>
    /// IsEdit and IsValid are plain flags that start as false. This class performs no validation to
    /// set IsValid.
    /// </summary>
    public decimal ApprovedAmount { get; set; }
    public string CompanyName { get; set; }
    public string CompanyNumber { get; set; }
    public decimal CreditsApplied { get; set; }
    public string Description { get; set; }
    public string GLAccountNumber { get; set; }
    public bool IsEdit { get; set; }
    public bool IsValid { get; set; }
    public string PayToAddress1 { get; set; }
    public string PayToAddress2 { get; set; }
    public string PayToCity { get; set; }
    public string PayToState { get; set; }
    public string PayToZipCode { get; set; }
    public decimal Prepayment { get; set; }
    public string StatusDescription { get; set; }
    public DateTime? VoidDate { get; set; }
}

public class APApprovalVM : APApproval, Talrenia.Accounting.ViewModels.APApproval.IAPApprovalViewModel<int>
{
    /// <summary>
    /// CheckNumber is a nullable int, so an approval with no check stays null instead of 0.
    /// Approved and Pay are independent flags.
    /// </summary>
    public decimal Amount { get; set; }
    public decimal APHeaderAppliedAmount { get; set; }
    public string APHeaderTypeSys { get; set; }
    public bool Approved { get; set; }
    public int? CheckNumber { get; set; }
    public string CompanyName { get; set; }
    public decimal DiscountableAmount { get; set; }
    public bool Pay { get; set; }
    public int PaymentTermID { get; set; }
}
