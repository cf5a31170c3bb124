/*
 * Declares the data-access contract for the accounting module. It has one GenericDbSet per record
 * kind, and each set is typed by a model interface rather than a concrete entity. Code written
 * against it can therefore run on any implementation that supplies those sets. The implementer
 * chooses the key type TKey, and it flows into every keyed model. The lookup sets typed ISysCode,
 * ICode and ICodeGLSubcategory take no key parameter. Company and workflow sets come in through
 * the two inherited context interfaces.
 */
using Talrenia.Accounting.Models;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;
using Talrenia.Company.Data;
using Talrenia.Workflow.Data;

namespace Talrenia.Accounting.Data;

/// <summary>
/// Every keyed model interface below repeats the struct and IEquatable constraint, so any TKey
/// chosen here must also satisfy each set's element type. Because of struct, TKey? in the models is
/// a Nullable&lt;TKey&gt;. IDisposable lets callers wrap an instance in a using block.
/// </summary>
public interface IAccountingDbContext<TKey> : IDbContext,
	                                          IDisposable,
	                                          ICompanyDbContext<TKey>,
	                                          IWorkflowDbContext<TKey> where TKey : struct, IEquatable<TKey>
{
	GenericDbSet<IARHeader<TKey>> ARHeader { get; }
	GenericDbSet<IARDetail<TKey>> ARDetail { get; }
	GenericDbSet<ISOHeader<TKey>> SOHeader { get; }
	GenericDbSet<ISODetail<TKey>> SODetail { get; }
	GenericDbSet<IItemMaster<TKey>> ItemMaster { get; }
	GenericDbSet<IItemLotSerial<TKey>> ItemLotSerial { get; }
	GenericDbSet<IGLHeader<TKey>> GLHeader { get; }
	GenericDbSet<IGLDetail<TKey>> GLDetail { get; }
	GenericDbSet<IItemLocation<TKey>> ItemLocation { get; }
	GenericDbSet<IItemBOM<TKey>> ItemBOM { get; }
	GenericDbSet<IItemPhysicalDetail<TKey>> ItemPhysicalDetail { get; }
	GenericDbSet<IApplicationDefault<TKey>> ApplicationDefault { get; }
	GenericDbSet<IItemTransaction<TKey>> ItemTransaction { get; }
	GenericDbSet<ICashReceiptHeader<TKey>> CashReceiptHeader { get; }
	GenericDbSet<ICashReceiptDetail<TKey>> CashReceiptDetail { get; }
	GenericDbSet<IGLAccount<TKey>> GLAccount { get; }
	GenericDbSet<IAPHeader<TKey>> APHeader { get; }
	GenericDbSet<IAPApproval<TKey>> APApproval { get; }
	GenericDbSet<IAPPOLink<TKey>> APPOLink { get; }
	/// <summary>
	/// All the Sys sets share the ISysCode element type, so only the property name tells them
	/// apart; code that reads the wrong one still compiles.
	/// </summary>
	GenericDbSet<ISysCode> SysARHeaderType { get; }
	GenericDbSet<ISysCode> SysARHeaderStatus { get; }
	GenericDbSet<ISysCode> SysCashPaymentHeaderType { get; }
	GenericDbSet<ISysCode> SysGLCategory { get; }
	GenericDbSet<ISysCode> SysGLDetailType { get; }
	GenericDbSet<ISysCode> SysGLHeaderStatus { get; }
	GenericDbSet<ISysCode> SysItemTransactionType { get; }
	GenericDbSet<ISysCode> SysSODetailType { get; }
	GenericDbSet<ISysCode> SysSOHeaderStatus { get; }
	GenericDbSet<ISysCode> SysSOHeaderType { get; }
	/// <summary>
	/// ICodeGLSubcategory is the only lookup element type here that extends ICode with an extra
	/// member.
	/// </summary>
	GenericDbSet<ICodeGLSubcategory> CodeGLSubcategory { get; }
	GenericDbSet<IPOHeader<TKey>> POHeader { get; }
	GenericDbSet<IPODetail<TKey>> PODetail { get; }
	GenericDbSet<ICashPaymentHeader<TKey>> CashPaymentHeader { get; }
	GenericDbSet<ICashPaymentDetail<TKey>> CashPaymentDetail { get; }
	GenericDbSet<ISalesRep<TKey>> SalesRep { get; }
	GenericDbSet<ISysCode> SysLotSerialType { get; }
	/// <summary>
	/// The Code sets share the plain ICode element type, like the Sys sets share ISysCode.
	/// </summary>
	GenericDbSet<ICode> CodeItemType { get; }
	GenericDbSet<ICode> CodeUnitOfMeasure { get; }
	GenericDbSet<ICode> CodeItemGroup { get; }
	GenericDbSet<ICode> CodeLocation { get; }
	GenericDbSet<IGLChecking<TKey>> GLChecking { get; }
	GenericDbSet<IGLBankReconcile<TKey>> GLBankReconcile { get; }
	GenericDbSet<IGLDistributionHeader<TKey>> GLDistributionHeader { get; }
	GenericDbSet<IGLDistributionDetail<TKey>> GLDistributionDetail { get; }
	GenericDbSet<IGLPeriod<TKey>> GLPeriod { get; }
	GenericDbSet<IWorkOrderHeader<TKey>> WorkOrderHeader { get; }
	GenericDbSet<IWorkOrderItem<TKey>> WorkOrderItem { get; }
	GenericDbSet<IPaymentTerm<TKey>> PaymentTerm { get; }
}
