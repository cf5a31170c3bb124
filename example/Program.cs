// A caller's part: subclasses the accounting logic, creates a database, sets up defaults and GL
// accounts, posts a sales invoice and prints its GL lines and the receivable account's balance.
// Usage: dotnet run --project example -- <database name>
using Talrenia.Accounting.Data;
using Talrenia.Accounting.Data.Entities;
using Talrenia.Accounting.Helpers;

// The first command-line argument names the database; without one, accounting_example is used.
var databaseName = args.Length > 0 ? args[0] : "accounting_example";
using var db = new AccountingDbContext(databaseName);
// Deleting and then recreating gives a fresh schema with the seeded Sys rows on every run, and it
// discards any existing data in that database.
db.Database.EnsureDeleted();
db.Database.EnsureCreated();

// Each account is saved immediately so that its database-generated IDGLAccount is filled before
// ApplicationDefault refers to it.
GLAccount Account(int number, string category, string description)
{
    var account = new GLAccount { AccountNumber = number, GLCategorySys = category, GLSubcategoryCode = "GEN", Description = description, Active = true };
    db.Add(account);
    db.SaveChanges();
    return account;
}

var receivable = Account(1200, "Assets", "Accounts Receivable");
// The defaults record links each role to one of the accounts just created by its ID.
db.Add(new ApplicationDefault
{
    CompanyName = "Example Co",
    PostToGL = true,
    ARGLAccountID = receivable.IDGLAccount,
    InventoryGLAccountID = Account(1300, "Assets", "Inventory").IDGLAccount,
    RevenueGLAccountID = Account(4000, "Revenue", "Sales").IDGLAccount,
    SalesTaxPayableGLAccountID = Account(2200, "Liabilities", "Sales Tax Payable").IDGLAccount,
    CustomerShippingGLAccountID = Account(4100, "Revenue", "Shipping Income").IDGLAccount,
    COGSGLAccountID = Account(5000, "Expenses", "Cost of Goods Sold").IDGLAccount,
});
// LotSerialTypeSys uses "None", one of the values seeded for SysLotSerialType.
var item = new ItemMaster { ItemNumber = "W-100", ItemDescription = "Widget", LotSerialTypeSys = "None", Stocking = true };
db.Add(item);
db.SaveChanges();

// The totals match the single line added below: 4 × 50.00 gives 200.00, and adding 16.00 tax gives
// a TotalAmount of 216.00.
var invoice = new ARHeader { ARHeaderTypeSys = "Invoice", ARHeaderStatusSys = "Pending", InvoiceDate = DateTime.Today, TotalAmount = 216.00m, TaxTotal = 16.00m };
db.Add(invoice);
// The header is saved first so that IDARHeader exists before the detail line stores it in
// ARHeaderID.
db.SaveChanges();
db.Add(new ARDetail { ARHeaderID = invoice.IDARHeader, ItemMasterID = item.IDItemMaster, ARDetailTypeSys = "Sale", LineNumber = 1, Quantity = 4, DiscountedPrice = 50.00m, UnitCost = 30.00m });
db.SaveChanges();

// The logic runs on the same context, so it sees the rows saved above.
var logic = new ExampleAccountingLogic(db);
Console.WriteLine($"ARHeaderGLPost: {logic.ARHeaderGLPost(invoice.IDARHeader)}");

// Picks the GL lines whose header points back to this invoice through TableName "ARHeader" and
// RecordID, and joins the account to print its number and name.
var lines = from d in db.Set<GLDetail>()
            join h in db.Set<GLHeader>() on d.GLHeaderID equals h.IDGLHeader
            join a in db.Set<GLAccount>() on d.GLAccountID equals a.IDGLAccount
            where h.TableName == "ARHeader" && h.RecordID == invoice.IDARHeader
            orderby d.IDGLDetail
            select new { h.Description, a.AccountNumber, Name = a.Description, d.GLDetailTypeSys, d.Amount };
foreach (var line in lines)
    Console.WriteLine($"{line.Description}: {line.AccountNumber} {line.Name,-20} {line.GLDetailTypeSys,-6} {line.Amount,10:N2}");
// The balance is read through the logic class for the receivable account created at the start.
Console.WriteLine($"Balance of {receivable.AccountNumber} {receivable.Description}: {logic.GetCurrentBalance(receivable.IDGLAccount):N2}");

/// <summary>
/// BaseAccountingLogic is abstract, so a concrete subclass is needed before it can be instantiated;
/// this one adds nothing beyond passing the context to the base.
/// </summary>
class ExampleAccountingLogic : BaseAccountingLogic<int>
{
    public ExampleAccountingLogic(IAccountingDbContext<int> db) : base(db) { }
}
