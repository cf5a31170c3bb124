/*
 * Each test gets its own database, named with a new GUID, that is created when the test object is
 * built and deleted in Dispose. All helpers share one context and one logic object over that
 * database. Seeding helpers save at once, so each returned entity already carries its generated
 * key. PostedLines reads results back through a separate context. Workbook builds .xlsx input in
 * memory for import tests.
 */
using Microsoft.EntityFrameworkCore;
using NPOI.XSSF.UserModel;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.Helpers;

namespace Talrenia.Accounting.Tests;

/// <summary>The caller's subclass of the accounting logic.</summary>
public class AccountingLogic : BaseAccountingLogic<int>
{
    public AccountingLogic(IAccountingDbContext<int> db) : base(db) { }
}

/// <summary>
/// Base of every test: a fresh PostgreSQL database for each test, dropped afterwards, with the
/// library's context and accounting logic over it.
/// </summary>
public abstract class TestDatabase : IDisposable
{
    /// <summary>
    /// The "N" format is 32 hex digits with no hyphens, so each test instance gets a distinct name
    /// made only of letters, digits and underscores.
    /// </summary>
    protected readonly string databaseName = "acct_test_" + Guid.NewGuid().ToString("N");
    protected readonly AccountingDbContext db;
    protected readonly AccountingLogic logic;

    protected TestDatabase()
    {
        db = new AccountingDbContext(databaseName);
        // EnsureCreated builds the schema from the model; without it the first SaveChanges has no
        // tables to write to.
        db.Database.EnsureCreated();
        logic = new AccountingLogic(db);
    }

    public virtual void Dispose()
    {
        // The database is deleted while the context is still open, because EnsureDeleted runs
        // through this context.
        db.Database.EnsureDeleted();
        db.Dispose();
    }

    /// <summary>A fresh context on the same database, to read what was really stored.</summary>
    protected AccountingDbContext Reread() => new(databaseName);

    /// <summary>
    /// SaveChanges runs at once, so generated keys are filled in on the returned entity before any
    /// caller reads them.
    /// </summary>
    protected T Save<T>(T entity) where T : class
    {
        db.Add(entity);
        db.SaveChanges();
        return entity;
    }

    protected GLAccount Account(int number, string category)
        => Save(new GLAccount { AccountNumber = number, Description = "Account " + number, GLCategorySys = category, GLSubcategoryCode = "SUB", Active = true });

    /// <summary>The defaults row with one GL account for each default the jobs post to.</summary>
    protected ApplicationDefault Defaults(bool postToGL = true)
    {
        var d = new ApplicationDefault { CompanyName = "Test Co", PostToGL = postToGL };
        // Each Account call saves its row first, so its IDGLAccount is set before the defaults row
        // stores that id.
        d.InventoryGLAccountID = Account(1300, "Assets").IDGLAccount;
        d.ARGLAccountID = Account(1200, "Assets").IDGLAccount;
        d.ARCashGLAccountID = Account(1000, "Assets").IDGLAccount;
        d.APCashGLAccountID = Account(1010, "Assets").IDGLAccount;
        d.InventoryClearingGLAccountID = Account(1310, "Assets").IDGLAccount;
        d.InventoryWIPGLAccountID = Account(1320, "Assets").IDGLAccount;
        d.APGLAccountID = Account(2000, "Liabilities").IDGLAccount;
        d.AccruedPayablesGLAccountID = Account(2010, "Liabilities").IDGLAccount;
        d.SalesTaxPayableGLAccountID = Account(2200, "Liabilities").IDGLAccount;
        d.CustomerPrepaymentGLAccountID = Account(2300, "Liabilities").IDGLAccount;
        d.RevenueGLAccountID = Account(4000, "Revenue").IDGLAccount;
        d.CustomerShippingGLAccountID = Account(4100, "Revenue").IDGLAccount;
        d.COGSGLAccountID = Account(5000, "Expenses").IDGLAccount;
        d.SalesDiscountGLAccountID = Account(5100, "Expenses").IDGLAccount;
        d.InventoryAdjustmentsGLAccountID = Account(5200, "Expenses").IDGLAccount;
        return Save(d);
    }

    /// <summary>The posted lines of the GL entries written for a record, as (account, type, amount).</summary>
    protected List<(int Account, string Type, decimal Amount)> PostedLines(string table, int recordId)
    {
        // A fresh context ignores the entities db is tracking, so the query sees only what reached
        // the database.
        using var read = Reread();
        // Only headers with status "Posted" count, and lines come in detail-id order. Rows are
        // read into an anonymous type first because an expression tree cannot contain a tuple
        // literal.
        return (from h in read.Set<GLHeader>()
                join d in read.Set<GLDetail>() on h.IDGLHeader equals d.GLHeaderID
                join a in read.Set<GLAccount>() on d.GLAccountID equals a.IDGLAccount
                where h.TableName == table && h.RecordID == recordId && h.GLHeaderStatusSys == "Posted"
                orderby d.IDGLDetail
                select new { a.AccountNumber, d.GLDetailTypeSys, d.Amount }).ToList()
            .Select(x => (x.AccountNumber, x.GLDetailTypeSys, x.Amount)).ToList();
    }

    /// <summary>
    /// If no line has the given type, the sum is 0.
    /// </summary>
    protected static decimal Side(IEnumerable<(int Account, string Type, decimal Amount)> lines, string type)
        => lines.Where(l => l.Type == type).Sum(l => l.Amount);

    /// <summary>An .xlsx workbook whose first sheet holds the given rows (null leaves a cell empty).</summary>
    protected static MemoryStream Workbook(params object[][] rows)
    {
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet("Import");
        for (int r = 0; r < rows.Length; r++)
        {
            var row = sheet.CreateRow(r);
            for (int c = 0; c < rows[r].Length; c++)
            {
                switch (rows[r][c])
                {
                    case null: break;
                    case string s: row.CreateCell(c).SetCellValue(s); break;
                    case bool b: row.CreateCell(c).SetCellValue(b); break;
                    default: row.CreateCell(c).SetCellValue(Convert.ToDouble(rows[r][c])); break;
                }
            }
        }
        var stream = new MemoryStream();
        // Passing true leaves the stream open after writing. Resetting Position lets a reader
        // start at byte 0.
        workbook.Write(stream, true);
        stream.Position = 0;
        return stream;
    }
}
