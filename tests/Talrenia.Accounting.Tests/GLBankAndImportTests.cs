/*
 * Tests bank reconciliation, GL subcategory maintenance and spreadsheet import of GL accounts
 * against the test database. Two small subclasses close the generic reconcile and import logic
 * over int keys so the tests can construct them. Each test seeds rows with the inherited Save,
 * calls the logic under test, then checks the stored rows through the disposable context that
 * Reread returns rather than trusting the objects it passed in.
 */
using Talrenia.Accounting.Helpers.GL;
using Talrenia.CodeMaintenance;
using Talrenia.Accounting.ViewModels;

namespace Talrenia.Accounting.Tests;

/// <summary>
/// Binds the generic reconcile logic to int keys. It takes both the database and the shared
/// AccountingLogic.
/// </summary>
public class GLBankReconcileLogic : BaseGLBankReconcileLogic<int>
{
    public GLBankReconcileLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic) : base(db, logic) { }
}

/// <summary>
/// Binds the generic import logic to int keys. Unlike reconcile, it needs only the database.
/// </summary>
public class GLAccountImportLogic : BaseGLAccountImportLogic<int>
{
    public GLAccountImportLogic(Data.IAccountingDbContext<int> db) : base(db) { }
}

public class GLBankReconcileTests : TestDatabase
{
    [Fact]
    public async Task Reconciliation_links_the_cleared_deposit_batch_and_payment_only()
    {
        // Batch B1 is split over two receipts (100 + 50), so the single grid row for B1 with
        // Deposits 150 must reach both receipts through the batch name. B2 and payment 102 stay
        // uncleared to prove that only cleared rows are linked.
        var reconcile = new GLBankReconcileLogic(db, logic);
        var bank = Save(new GLAccount { AccountNumber = 1010, Segment1 = "01", Description = "Bank", GLCategorySys = "Assets" });
        var day = new DateTime(2026, 7, 1);
        var batch1 = Save(new CashReceiptHeader { GLAccountID = bank.IDGLAccount, ReceiptDate = day, DepositBatch = "B1", Amount = 100, CashReceiptHeaderStatusSys = "Accepted" });
        var batch2 = Save(new CashReceiptHeader { GLAccountID = bank.IDGLAccount, ReceiptDate = day, DepositBatch = "B1", Amount = 50, CashReceiptHeaderStatusSys = "Accepted" });
        var open = Save(new CashReceiptHeader { GLAccountID = bank.IDGLAccount, ReceiptDate = day, DepositBatch = "B2", Amount = 70, CashReceiptHeaderStatusSys = "Accepted" });
        var paid = Save(new CashPaymentHeader { GLAccountID = bank.IDGLAccount, Amount = 30, CashPaymentHeaderStatusSys = "Open", Reference = "101" });
        var unpaid = Save(new CashPaymentHeader { GLAccountID = bank.IDGLAccount, Amount = 40, CashPaymentHeaderStatusSys = "Open", Reference = "102" });

        var vm = reconcile.NewGLBankReconcile<GLBankReconcileVM>();
        (vm.GLAccountID, vm.StartDate, vm.EndDate, vm.ReconcileEndingBalance) = (bank.IDGLAccount, day, day.AddDays(30), 120);
        // Deposit rows identify their receipts by DepositBatch, while payment rows identify theirs
        // by RecordID. Rows with Clear false must leave their records untouched.
        var grid = new List<IGLBankReconcileGridViewModel<int>>
        {
            new GLBankReconcileGridVM { Clear = true, Description = "Deposit B1", Date = day, DepositBatch = "B1", Deposits = 150 },
            new GLBankReconcileGridVM { Clear = false, Description = "Deposit B2", Date = day, DepositBatch = "B2", Deposits = 70 },
            new GLBankReconcileGridVM { Clear = true, Description = "Payment 101", RecordID = paid.IDCashPaymentHeader, Withdrawals = 30 },
            new GLBankReconcileGridVM { Clear = false, Description = "Payment 102", RecordID = unpaid.IDCashPaymentHeader, Withdrawals = 40 }
        };
        var id = (await reconcile.AddGLBankReconcile(vm, grid)).Value;

        using (var read = Reread())
        {
            var receipts = read.Set<CashReceiptHeader>().ToDictionary(r => r.IDCashReceiptHeader);
            // Both receipts of the cleared batch are expected to be marked reconciled, linked to
            // the new reconcile id and dated with day, which here is both the receipt date and
            // StartDate.
            Assert.All(new[] { batch1, batch2 }, r => Assert.Equal((true, (int?)id, (DateTime?)day), (receipts[r.IDCashReceiptHeader].Reconciled, receipts[r.IDCashReceiptHeader].GLBankReconcileID, receipts[r.IDCashReceiptHeader].ReconciledDate)));
            Assert.Equal((false, (int?)null), (receipts[open.IDCashReceiptHeader].Reconciled, receipts[open.IDCashReceiptHeader].GLBankReconcileID));
            var payments = read.Set<CashPaymentHeader>().ToDictionary(p => p.IDCashPaymentHeader);
            // A cleared payment changes status from Open to Cleared as well as gaining the link.
            Assert.Equal(("Cleared", (int?)id), (payments[paid.IDCashPaymentHeader].CashPaymentHeaderStatusSys, payments[paid.IDCashPaymentHeader].GLBankReconcileID));
            Assert.Equal(("Open", (int?)null), (payments[unpaid.IDCashPaymentHeader].CashPaymentHeaderStatusSys, payments[unpaid.IDCashPaymentHeader].GLBankReconcileID));
            Assert.Equal(120m, read.Set<GLBankReconcile>().Single().ClosedAmount);
        }

        var stored = await reconcile.GetGLBankReconcile<GLBankReconcileVM>(id);
        // Reading the reconcile back joins the account and formats its number as
        // AccountNumber-Segment1.
        Assert.Equal(("1010-01", "Bank"), (stored.GLAccountNumber, stored.Description));
        stored.BankEndingBalance = 125;
        Assert.Equal(id, await reconcile.SaveGLBankReconcile(stored));
        Assert.Equal(125m, Reread().Set<GLBankReconcile>().Single().BankEndingBalance);
        // A second delete reports NOTFOUND instead of throwing, and Get then returns null.
        Assert.Equal("OK", await reconcile.DeleteGLBankReconcile(id));
        Assert.Equal("NOTFOUND", await reconcile.DeleteGLBankReconcile(id));
        Assert.Null(await reconcile.GetGLBankReconcile<GLBankReconcileVM>(id));
    }
}

public class GLSubCategoryTests : TestDatabase
{
    private readonly BaseGLSubCategoryLogic<int> subcategories;

    /// <summary>
    /// The subcategory logic depends on the code-maintenance logic as well as the database.
    /// </summary>
    public GLSubCategoryTests() => subcategories = new BaseGLSubCategoryLogic<int>(db, new BaseCodeMaintenanceLogic<int>());

    [Fact]
    public async Task Subcategories_are_numbered_added_read_saved_and_deleted()
    {
        // On an empty table the new subcategory gets Sequence 1 and Active true. Once one is
        // added, the next proposal is 2.
        var first = await subcategories.NewGLSubCategory();
        Assert.Equal((1, true), (first.Sequence, first.Active));
        (first.Code, first.Description, first.GLCategorySys) = ("CASH", "Cash", "Assets");
        Assert.True((await subcategories.ValidateGLSubCategory(first)).IsValid);
        await subcategories.AddGLSubCategory(first);
        Assert.Equal(2, (await subcategories.NewGLSubCategory()).Sequence);

        Assert.True(await subcategories.CodeGLSubcategoryExists("CASH"));
        Assert.False(await subcategories.CodeGLSubcategoryExists("BANK"));
        var stored = await subcategories.GetGLSubCategory("CASH");
        // The edit is a separate object carrying the same Code and Sequence, so the save has to
        // locate the stored row by code.
        var edit = new CodeGLSubcategory { Code = "CASH", Description = "Cash and bank", GLCategorySys = "Assets", Active = true, Sequence = stored.Sequence };
        await subcategories.SaveGLSubCategory(edit);
        Assert.Equal("Cash and bank", Reread().Set<CodeGLSubcategory>().Single().Description);
        await subcategories.DeleteGLSubCategory("CASH");
        Assert.Empty(Reread().Set<CodeGLSubcategory>());
    }

    [Fact]
    public async Task Validation_reports_missing_fields_long_codes_and_an_inactive_code_in_use()
    {
        // One active account uses CASH and one inactive account uses OLD. Only use by an active
        // account should block deactivation.
        Save(new GLAccount { AccountNumber = 1000, Description = "Cash", GLCategorySys = "Assets", GLSubcategoryCode = "CASH", Active = true });
        Save(new GLAccount { AccountNumber = 1001, Description = "Old", GLCategorySys = "Assets", GLSubcategoryCode = "OLD", Active = false });

        // Two faults come back at once, keyed by property: CASH is in use by an active account,
        // and GLCategorySys is missing.
        var errors = (await subcategories.ValidateGLSubCategory(new CodeGLSubcategory { Code = "CASH", Description = "Cash", Active = false })).Errors;
        Assert.Equal(new[] { "Active", "GLCategorySys" }, errors.Keys.OrderBy(k => k));
        Assert.Equal("Subcategory is in use, and cannot be inactive.", errors["Active"].Single());

        // OLD is referenced only by an inactive account, so deactivating it passes.
        Assert.True((await subcategories.ValidateGLSubCategory(new CodeGLSubcategory { Code = "OLD", Description = "Old", GLCategorySys = "Assets", Active = false })).IsValid);
        // A 51-character code and a whitespace-only description are both rejected, while the other
        // fields are valid.
        errors = (await subcategories.ValidateGLSubCategory(new CodeGLSubcategory { Code = new string('X', 51), Description = " ", GLCategorySys = "Assets", Active = true })).Errors;
        Assert.Equal(new[] { "Code", "Description" }, errors.Keys.OrderBy(k => k));
    }
}

public class GLAccountImportTests : TestDatabase
{
    /// <summary>
    /// Column names in the exact order the import expects. Changing any entry makes the whole file
    /// fail the format check.
    /// </summary>
    private static readonly object[] Header = { "AccountNumber", "Segment1", "Segment2", "Description", "GLCategorySys", "GLSubcategoryCode", "Active", "BudgetAmount" };

    [Fact]
    public void Import_creates_the_good_rows_and_reports_the_others_by_line()
    {
        Save(new CodeGLSubcategory { Code = "CASH", Description = "Cash", GLCategorySys = "Assets", Active = true, Sequence = 1 });
        Save(new CodeGLSubcategory { Code = "LTD", Description = "Long-term debt", GLCategorySys = "Liabilities", Active = true, Sequence = 2 });
        var file = Workbook(Header,
            new object[] { 1000, null, null, "Cash", "Assets", "CASH", true, 100 },
            new object[] { 1010, "01", null, "Petty cash", "assets", " ca sh ", false, 0 },
            new object[] { 1020, null, null, "Bad", "Assets", "NOPE", true, 0 },
            new object[] { 1000, null, null, "Cash again", "Assets", "CASH", true, 0 },
            new object[] { 2600, null, null, "Bonds payable", "Liabilities", "LTD", true, 0 });

        var result = new GLAccountImportLogic(db).Run(file);

        Assert.Equal("Records Attempted: 5\nRecords Imported: 3\nRecords Rejected: 2", result["Success"]);
        Assert.Contains("Enter a valid Subcategory Code.", result["Error-Line4"]);
        Assert.Equal("Account already exists", result["Error-Line5"]);
        Assert.Equal(3, result.Count);
        using var read = Reread();
        var accounts = read.Set<GLAccount>().OrderBy(a => a.AccountNumber).ToList();
        Assert.Equal(new[] { 1000, 1010, 2600 }, accounts.Select(a => a.AccountNumber));
        Assert.Equal(("Petty cash", "01", "Assets", "CASH", false), (accounts[1].Description, accounts[1].Segment1, accounts[1].GLCategorySys, accounts[1].GLSubcategoryCode, accounts[1].Active));
        Assert.Equal(100m, accounts[0].BudgetAmount);
        Assert.Equal("Liabilities", accounts[2].GLCategorySys);
    }

    [Fact]
    public void Import_with_a_wrong_header_or_an_unreadable_file_imports_nothing()
    {
        // The header is cloned so the shared static array stays intact for the other test.
        var header = (object[])Header.Clone();
        header[3] = "Name";
        var result = new GLAccountImportLogic(db).Run(Workbook(header, new object[] { 1000, null, null, "Cash", "Assets", "CASH", true, 0 }));
        Assert.Equal(new[] { "Format" }, result.Keys);

        // Bytes that are not a workbook yield a single ERROR entry instead of an exception.
        result = new GLAccountImportLogic(db).Run(new MemoryStream(new byte[] { 1, 2, 3 }));
        Assert.Equal(new[] { "ERROR" }, result.Keys);
        Assert.Empty(Reread().Set<GLAccount>());
    }
}
