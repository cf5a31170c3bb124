/*
 * Maps the accounting entities to a PostgreSQL database through EF Core and Npgsql. The
 * constructor only stores the database name, and OnConfiguring turns it into a connection string
 * when the context first needs one. Each public property wraps one entity class in a GenericDbSet
 * typed by the interface the logic classes use. OnModelCreating gives every class its key, sizes
 * the code tables and seeds the Sys lookup tables. Both SaveChanges overrides stamp the audit
 * columns before saving, so UserName has to be set before a save for the user columns to be
 * filled.
 */
using Microsoft.EntityFrameworkCore;
using Talrenia.Accounting.Data.Entities;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;
using Talrenia.Company.Data;
using Talrenia.Workflow.Data;

namespace Talrenia.Accounting.Data;

/// <summary>
/// The accounting database on PostgreSQL. The server comes from the ACCOUNTING_DB connection
/// string (default Host=localhost;Username=postgres;Password=postgres), the database name from the
/// caller; EnsureCreated() builds the schema with the Sys values the library compares.
/// </summary>
public class AccountingDbContext : DbContext, IAccountingDbContext<int>
{
	/// <summary>
	/// Used only when the ACCOUNTING_DB environment variable is unset; it names a server and login
	/// but no database.
	/// </summary>
	public const string DefaultServer = "Host=localhost;Username=postgres;Password=postgres";

	/// <summary>
	/// Read only in OnConfiguring, so the database is chosen when the context first opens a
	/// connection, not in the constructor.
	/// </summary>
	private readonly string databaseName;

	public AccountingDbContext(string databaseName)
	{
		this.databaseName = databaseName;
	}

	/// <summary>
	/// When null, StampAudit leaves AddUser and ChangeUser as they are and still sets the dates.
	/// </summary>
	public string UserName { get; set; }

	/// <summary>
	/// Appends the database to whichever server string applies. Example: with ACCOUNTING_DB unset
	/// and the name accounting_example, the result is the default server string followed by
	/// ";Database=accounting_example".
	/// </summary>
	public static string ConnectionString(string databaseName) =>
		$"{Environment.GetEnvironmentVariable("ACCOUNTING_DB") ?? DefaultServer};Database={databaseName}";

	protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
	{
		// A provider that is already configured is kept; otherwise the context connects with the
		// string built above.
		if (!optionsBuilder.IsConfigured)
			optionsBuilder.UseNpgsql(ConnectionString(databaseName));
	}

	/// <summary>
	/// The constraint TEntity : T makes the compiler check that each concrete entity class
	/// implements the interface its property exposes. A new wrapper is created on every property
	/// access and is handed the context and the concrete entity type.
	/// </summary>
	private GenericDbSet<T> Set<T, TEntity>() where T : class where TEntity : class, T => new(this, typeof(TEntity));

	/// <summary>
	/// Each property exposes the interface type while the concrete class in Entities decides the
	/// table being used.
	/// </summary>
	public GenericDbSet<IARHeader<int>> ARHeader => Set<IARHeader<int>, Entities.ARHeader>();
	public GenericDbSet<IARDetail<int>> ARDetail => Set<IARDetail<int>, Entities.ARDetail>();
	public GenericDbSet<ISOHeader<int>> SOHeader => Set<ISOHeader<int>, Entities.SOHeader>();
	public GenericDbSet<ISODetail<int>> SODetail => Set<ISODetail<int>, Entities.SODetail>();
	public GenericDbSet<IItemMaster<int>> ItemMaster => Set<IItemMaster<int>, Entities.ItemMaster>();
	public GenericDbSet<IItemLotSerial<int>> ItemLotSerial => Set<IItemLotSerial<int>, Entities.ItemLotSerial>();
	public GenericDbSet<IGLHeader<int>> GLHeader => Set<IGLHeader<int>, Entities.GLHeader>();
	public GenericDbSet<IGLDetail<int>> GLDetail => Set<IGLDetail<int>, Entities.GLDetail>();
	public GenericDbSet<IItemLocation<int>> ItemLocation => Set<IItemLocation<int>, Entities.ItemLocation>();
	public GenericDbSet<IItemBOM<int>> ItemBOM => Set<IItemBOM<int>, Entities.ItemBOM>();
	public GenericDbSet<IItemPhysicalDetail<int>> ItemPhysicalDetail => Set<IItemPhysicalDetail<int>, Entities.ItemPhysicalDetail>();
	public GenericDbSet<IApplicationDefault<int>> ApplicationDefault => Set<IApplicationDefault<int>, Entities.ApplicationDefault>();
	public GenericDbSet<IItemTransaction<int>> ItemTransaction => Set<IItemTransaction<int>, Entities.ItemTransaction>();
	public GenericDbSet<ICashReceiptHeader<int>> CashReceiptHeader => Set<ICashReceiptHeader<int>, Entities.CashReceiptHeader>();
	public GenericDbSet<ICashReceiptDetail<int>> CashReceiptDetail => Set<ICashReceiptDetail<int>, Entities.CashReceiptDetail>();
	public GenericDbSet<IGLAccount<int>> GLAccount => Set<IGLAccount<int>, Entities.GLAccount>();
	public GenericDbSet<IAPHeader<int>> APHeader => Set<IAPHeader<int>, Entities.APHeader>();
	public GenericDbSet<IAPApproval<int>> APApproval => Set<IAPApproval<int>, Entities.APApproval>();
	public GenericDbSet<IAPPOLink<int>> APPOLink => Set<IAPPOLink<int>, Entities.APPOLink>();
	/// <summary>
	/// Sys lookup tables share ISysCode, and their rows come from the Seed calls in
	/// OnModelCreating.
	/// </summary>
	public GenericDbSet<ISysCode> SysARHeaderType => Set<ISysCode, Entities.SysARHeaderType>();
	public GenericDbSet<ISysCode> SysARHeaderStatus => Set<ISysCode, Entities.SysARHeaderStatus>();
	public GenericDbSet<ISysCode> SysCashPaymentHeaderType => Set<ISysCode, Entities.SysCashPaymentHeaderType>();
	public GenericDbSet<ISysCode> SysGLCategory => Set<ISysCode, Entities.SysGLCategory>();
	public GenericDbSet<ISysCode> SysGLDetailType => Set<ISysCode, Entities.SysGLDetailType>();
	public GenericDbSet<ISysCode> SysGLHeaderStatus => Set<ISysCode, Entities.SysGLHeaderStatus>();
	public GenericDbSet<ISysCode> SysItemTransactionType => Set<ISysCode, Entities.SysItemTransactionType>();
	public GenericDbSet<ISysCode> SysSODetailType => Set<ISysCode, Entities.SysSODetailType>();
	public GenericDbSet<ISysCode> SysSOHeaderStatus => Set<ISysCode, Entities.SysSOHeaderStatus>();
	public GenericDbSet<ISysCode> SysSOHeaderType => Set<ISysCode, Entities.SysSOHeaderType>();
	public GenericDbSet<ICodeGLSubcategory> CodeGLSubcategory => Set<ICodeGLSubcategory, Entities.CodeGLSubcategory>();
	public GenericDbSet<IPOHeader<int>> POHeader => Set<IPOHeader<int>, Entities.POHeader>();
	public GenericDbSet<IPODetail<int>> PODetail => Set<IPODetail<int>, Entities.PODetail>();
	public GenericDbSet<ICashPaymentHeader<int>> CashPaymentHeader => Set<ICashPaymentHeader<int>, Entities.CashPaymentHeader>();
	public GenericDbSet<ICashPaymentDetail<int>> CashPaymentDetail => Set<ICashPaymentDetail<int>, Entities.CashPaymentDetail>();
	public GenericDbSet<ISalesRep<int>> SalesRep => Set<ISalesRep<int>, Entities.SalesRep>();
	public GenericDbSet<ISysCode> SysLotSerialType => Set<ISysCode, Entities.SysLotSerialType>();
	public GenericDbSet<ICode> CodeItemType => Set<ICode, Entities.CodeItemType>();
	public GenericDbSet<ICode> CodeUnitOfMeasure => Set<ICode, Entities.CodeUnitOfMeasure>();
	public GenericDbSet<ICode> CodeItemGroup => Set<ICode, Entities.CodeItemGroup>();
	public GenericDbSet<ICode> CodeLocation => Set<ICode, Entities.CodeLocation>();
	public GenericDbSet<IGLChecking<int>> GLChecking => Set<IGLChecking<int>, Entities.GLChecking>();
	public GenericDbSet<IGLBankReconcile<int>> GLBankReconcile => Set<IGLBankReconcile<int>, Entities.GLBankReconcile>();
	public GenericDbSet<IGLDistributionHeader<int>> GLDistributionHeader => Set<IGLDistributionHeader<int>, Entities.GLDistributionHeader>();
	public GenericDbSet<IGLDistributionDetail<int>> GLDistributionDetail => Set<IGLDistributionDetail<int>, Entities.GLDistributionDetail>();
	public GenericDbSet<IGLPeriod<int>> GLPeriod => Set<IGLPeriod<int>, Entities.GLPeriod>();
	public GenericDbSet<IWorkOrderHeader<int>> WorkOrderHeader => Set<IWorkOrderHeader<int>, Entities.WorkOrderHeader>();
	public GenericDbSet<IWorkOrderItem<int>> WorkOrderItem => Set<IWorkOrderItem<int>, Entities.WorkOrderItem>();
	public GenericDbSet<IPaymentTerm<int>> PaymentTerm => Set<IPaymentTerm<int>, Entities.PaymentTerm>();
	public GenericDbSet<ICompany<int>> Company => Set<ICompany<int>, Entities.Company>();
	public GenericDbSet<IContact<int>> Contact => Set<IContact<int>, Entities.Contact>();

	/// <summary>
	/// The records' DateTime values are local times, so they are stored without a time zone.
	/// </summary>
	protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
	{
		// Applies to every DateTime property in the model, such as IPOHeader.OrderDate; the next
		// line covers the nullable ones, such as AddDate and ChangeDate.
		configurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone");
		configurationBuilder.Properties<DateTime?>().HaveColumnType("timestamp without time zone");
	}

	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
		// The keys are named ID followed by the type name, which EF Core's key convention (Id or
		// type name plus Id) does not detect, so each key is declared explicitly.
		modelBuilder.Entity<Entities.ARHeader>().HasKey(e => e.IDARHeader);
		modelBuilder.Entity<Entities.ARDetail>().HasKey(e => e.IDARDetail);
		modelBuilder.Entity<Entities.SOHeader>().HasKey(e => e.IDSOHeader);
		modelBuilder.Entity<Entities.SODetail>().HasKey(e => e.IDSODetail);
		modelBuilder.Entity<Entities.ItemMaster>().HasKey(e => e.IDItemMaster);
		modelBuilder.Entity<Entities.ItemLotSerial>().HasKey(e => e.IDItemLotSerial);
		modelBuilder.Entity<Entities.GLHeader>().HasKey(e => e.IDGLHeader);
		modelBuilder.Entity<Entities.GLDetail>().HasKey(e => e.IDGLDetail);
		modelBuilder.Entity<Entities.ItemLocation>().HasKey(e => e.IDItemLocation);
		modelBuilder.Entity<Entities.ItemBOM>().HasKey(e => e.IDItemBOM);
		modelBuilder.Entity<Entities.ItemPhysicalDetail>().HasKey(e => e.IDItemPhysicalDetail);
		modelBuilder.Entity<Entities.ApplicationDefault>().HasKey(e => e.IDApplicationDefault);
		modelBuilder.Entity<Entities.ItemTransaction>().HasKey(e => e.IDItemTransaction);
		modelBuilder.Entity<Entities.CashReceiptHeader>().HasKey(e => e.IDCashReceiptHeader);
		modelBuilder.Entity<Entities.CashReceiptDetail>().HasKey(e => e.IDCashReceiptDetail);
		modelBuilder.Entity<Entities.GLAccount>().HasKey(e => e.IDGLAccount);
		modelBuilder.Entity<Entities.APHeader>().HasKey(e => e.IDAPHeader);
		modelBuilder.Entity<Entities.APApproval>().HasKey(e => e.IDAPApproval);
		modelBuilder.Entity<Entities.APPOLink>().HasKey(e => e.IDAPPOLink);
		// Sys tables are keyed by the value text itself, so each seeded value must be unique
		// within its table.
		modelBuilder.Entity<Entities.SysARHeaderType>().HasKey(e => e.SysValue);
		modelBuilder.Entity<Entities.SysARHeaderStatus>().HasKey(e => e.SysValue);
		modelBuilder.Entity<Entities.SysCashPaymentHeaderType>().HasKey(e => e.SysValue);
		modelBuilder.Entity<Entities.SysGLCategory>().HasKey(e => e.SysValue);
		modelBuilder.Entity<Entities.SysGLDetailType>().HasKey(e => e.SysValue);
		modelBuilder.Entity<Entities.SysGLHeaderStatus>().HasKey(e => e.SysValue);
		modelBuilder.Entity<Entities.SysItemTransactionType>().HasKey(e => e.SysValue);
		modelBuilder.Entity<Entities.SysSODetailType>().HasKey(e => e.SysValue);
		modelBuilder.Entity<Entities.SysSOHeaderStatus>().HasKey(e => e.SysValue);
		modelBuilder.Entity<Entities.SysSOHeaderType>().HasKey(e => e.SysValue);
		// Code tables are keyed and sized through CodeTable rather than declared inline.
		CodeTable<Entities.CodeGLSubcategory>(modelBuilder);
		modelBuilder.Entity<Entities.POHeader>().HasKey(e => e.IDPOHeader);
		modelBuilder.Entity<Entities.PODetail>().HasKey(e => e.IDPODetail);
		modelBuilder.Entity<Entities.CashPaymentHeader>().HasKey(e => e.IDCashPaymentHeader);
		modelBuilder.Entity<Entities.CashPaymentDetail>().HasKey(e => e.IDCashPaymentDetail);
		modelBuilder.Entity<Entities.SalesRep>().HasKey(e => e.IDSalesRep);
		modelBuilder.Entity<Entities.SysLotSerialType>().HasKey(e => e.SysValue);
		CodeTable<Entities.CodeItemType>(modelBuilder);
		CodeTable<Entities.CodeUnitOfMeasure>(modelBuilder);
		CodeTable<Entities.CodeItemGroup>(modelBuilder);
		CodeTable<Entities.CodeLocation>(modelBuilder);
		modelBuilder.Entity<Entities.GLChecking>().HasKey(e => e.IDGLChecking);
		modelBuilder.Entity<Entities.GLBankReconcile>().HasKey(e => e.IDGLBankReconcile);
		modelBuilder.Entity<Entities.GLDistributionHeader>().HasKey(e => e.IDGLDistributionHeader);
		modelBuilder.Entity<Entities.GLDistributionDetail>().HasKey(e => e.IDGLDistributionDetail);
		modelBuilder.Entity<Entities.GLPeriod>().HasKey(e => e.IDGLPeriod);
		modelBuilder.Entity<Entities.WorkOrderHeader>().HasKey(e => e.IDWorkOrderHeader);
		modelBuilder.Entity<Entities.WorkOrderItem>().HasKey(e => e.IDWorkOrderItem);
		modelBuilder.Entity<Entities.PaymentTerm>().HasKey(e => e.IDPaymentTerm);
		modelBuilder.Entity<Entities.Company>().HasKey(e => e.IDCompany);
		modelBuilder.Entity<Entities.Contact>().HasKey(e => e.IDContact);
		// GLDetail.Header is tied to the GLHeaderID column explicitly. GLHeader gets no collection
		// navigation, and the example's GL query joins on this column.
		modelBuilder.Entity<Entities.GLDetail>().HasOne(d => d.Header).WithMany().HasForeignKey(d => d.GLHeaderID);

		// These rows are inserted by EnsureCreated. The strings are the ones the code compares:
		// the example stores "Invoice", "Pending", "Sale", "None" and "Assets", and the credit
		// check compares "Invoice", "Accepted" and "Sales Order". A repeated value in one call
		// would produce two seed rows with the same key, which EF Core rejects while building the
		// model.
		Seed<SysARHeaderType>(modelBuilder, "Invoice", "Credit Memo", "Finance Charge", "Sales Return");
		Seed<SysARHeaderStatus>(modelBuilder, "Pending", "Accepted", "Complete", "Void");
		Seed<SysCashPaymentHeaderType>(modelBuilder, "Check", "Direct Deposit", "Apply Credits");
		Seed<SysGLCategory>(modelBuilder, "Assets", "Liabilities", "Equity", "Revenue", "Expenses");
		Seed<SysGLDetailType>(modelBuilder, "Debit", "Credit");
		Seed<SysGLHeaderStatus>(modelBuilder, "Pending", "Posted");
		Seed<SysItemTransactionType>(modelBuilder, "II", "IR", "CI", "CR", "WI", "WR", "SO", "SR", "PO", "PR");
		Seed<SysSODetailType>(modelBuilder, "Sale", "Return", "Freight");
		Seed<SysSOHeaderStatus>(modelBuilder, "Accepted", "Partial", "Complete");
		Seed<SysSOHeaderType>(modelBuilder, "Sales Order", "Sales Return");
		Seed<SysLotSerialType>(modelBuilder, "None", "LotReceipt", "LotShip", "SerialReceipt", "SerialShip");
	}

	/// <summary>
	/// ValidateCode in BaseCodeMaintenanceLogic reads these lengths through GetMaxLength. Example:
	/// a 51-character Code fails with "Code cannot be longer than 50 characters", and a Description
	/// is allowed up to 255 characters.
	/// </summary>
	private static void CodeTable<T>(ModelBuilder modelBuilder) where T : CodeBase
	{
		modelBuilder.Entity<T>().HasKey(e => e.Code);
		modelBuilder.Entity<T>().Property(e => e.Code).HasMaxLength(50);
		modelBuilder.Entity<T>().Property(e => e.Description).HasMaxLength(255);
	}

	/// <summary>
	/// Seeds one row per value, with the same text as both key and description; the new()
	/// constraint is what lets each row be constructed here.
	/// </summary>
	private static void Seed<T>(ModelBuilder modelBuilder, params string[] values) where T : SysCode, new()
	{
		modelBuilder.Entity<T>().HasData(values.Select(v => new T { SysValue = v, Description = v }).ToArray());
	}

	/// <summary>Stamps the audit fields of the records being saved with the time and UserName.</summary>
	public override int SaveChanges(bool acceptAllChangesOnSuccess)
	{
		// The parameterless SaveChanges() that Program.cs calls goes through this overload, so
		// every synchronous save is stamped first.
		StampAudit();
		return base.SaveChanges(acceptAllChangesOnSuccess);
	}

	public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
	{
		// Gives asynchronous saves the same stamping as synchronous ones.
		StampAudit();
		return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
	}

	private void StampAudit()
	{
		// Without this call, entities edited through their property setters could still report
		// Unchanged during the loop and would miss their ChangeDate.
		ChangeTracker.DetectChanges();
		foreach (var entry in ChangeTracker.Entries())
		{
			// Only Added and Modified entries are stamped. Deleted and Unchanged entries get a
			// null prefix and are skipped.
			var prefix = entry.State == EntityState.Added ? "Add" : entry.State == EntityState.Modified ? "Change" : null;
			// Entities that lack the matching Date property are skipped. For an entity that has
			// the Date property, the matching User property must also exist once UserName is set.
			if (prefix == null || entry.Metadata.FindProperty(prefix + "Date") == null) continue;
			// A caller-supplied AddDate is kept and only a null one becomes DateTime.Now.
			// ChangeDate is overwritten on every modification.
			if (prefix == "Change" || entry.Property(prefix + "Date").CurrentValue == null) entry.Property(prefix + "Date").CurrentValue = DateTime.Now;
			if (UserName != null) entry.Property(prefix + "User").CurrentValue = UserName;
		}
	}
}
