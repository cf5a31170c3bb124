/*
 * Tests posting to the general ledger through the shared AccountingLogic, and the maintenance
 * logic for journal entries, accounts, fiscal periods and distributions. Four thin subclasses bind
 * the generic logic classes to int keys and reuse the test base's db and logic, so a posting made
 * by one object is visible to another. PostedLines reports posted GLDetail rows for a table and
 * record as (account number, side, amount) tuples, and GetCurrentBalance shows how those rows roll
 * up. Most tests reread stored rows through a separate context to prove what was committed.
 */
using Talrenia.Accounting.Helpers.GL;
using Talrenia.Accounting.ViewModels.GLHeader;
using Talrenia.Common.Validation;

namespace Talrenia.Accounting.Tests;

public class GLHeaderLogic : BaseGLHeaderLogic<int>
{
    public GLHeaderLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic) : base(db, logic) { }
}

public class GLAccountLogic : BaseGLAccountLogic<int>
{
    public GLAccountLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic) : base(db, logic) { }
}

public class GLPeriodLogic : BaseGLPeriodLogic<int>
{
    public GLPeriodLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic) : base(db, logic) { }
}

public class GLDistributionLogic : BaseGLDistributionHeaderLogic<int>
{
    public GLDistributionLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic) : base(db, logic) { }
}

public class GLPostingTests : TestDatabase
{
    /// <summary>
    /// Builds a posting line by wrapping a new GLDetail. Debit and Credit are set on the wrapper,
    /// while the account id goes on the wrapped detail itself.
    /// </summary>
    private GLDetailViewModelWrapper<int> Line(int accountId, decimal debit, decimal credit)
    {
        var line = new GLDetailViewModelWrapper<int>(db.GLDetail.New()) { Debit = debit, Credit = credit };
        line.GLDetail.GLAccountID = accountId;
        return line;
    }

    [Fact]
    public void PostGL_writes_a_posted_header_with_one_line_each()
    {
        var cash = Account(1000, "Assets");
        var sales = Account(4000, "Revenue");

        // Debit 80 against credit 80 balances, so one posted header with one detail per input line
        // is expected.
        var result = logic.PostGL(new DateTime(2026, 5, 1), "Test", 7, "Cash sale", new() { Line(cash.IDGLAccount, 80, 0), Line(sales.IDGLAccount, 0, 80) });

        Assert.Equal("Posted", result);
        Assert.Equal(new[] { (1000, "Debit", 80m), (4000, "Credit", 80m) }, PostedLines("Test", 7));
    }

    [Fact]
    public void PostGL_refuses_unbalanced_lines_and_unknown_accounts_and_writes_nothing()
    {
        var cash = Account(1000, "Assets");
        var sales = Account(4000, "Revenue");

        // Each call breaks a different rule: debits 80 against credits 70, account id 9999 that
        // does not exist, and a single line with neither a debit nor a credit. None of them may
        // leave a header behind.
        Assert.Equal("Failed to post because credits do not equal debits.",
            logic.PostGL(DateTime.Now, "Test", 1, "x", new() { Line(cash.IDGLAccount, 80, 0), Line(sales.IDGLAccount, 0, 70) }));
        Assert.Equal("Failed to post because of invalid account number.",
            logic.PostGL(DateTime.Now, "Test", 1, "x", new() { Line(cash.IDGLAccount, 80, 0), Line(9999, 0, 80) }));
        Assert.Equal("Failed to post because of invalid detail.",
            logic.PostGL(DateTime.Now, "Test", 1, "x", new() { Line(cash.IDGLAccount, 0, 0) }));
        using var read = Reread();
        Assert.Empty(read.Set<GLHeader>());
    }

    private ARHeader Invoice(string type)
    {
        // Gives a header total of 110 with 10 tax and one Sale line of 2 × 50 = 100 revenue at a
        // cost of 2 × 20 = 40. These amounts appear in the expected postings below.
        var header = Save(new ARHeader { ARHeaderTypeSys = type, ARHeaderStatusSys = "Accepted", InvoiceDate = new DateTime(2026, 3, 1), TotalAmount = 110m, TaxTotal = 10m });
        Save(new ARDetail { ARHeaderID = header.IDARHeader, ARDetailTypeSys = "Sale", Quantity = 2, DiscountedPrice = 50m, UnitCost = 20m });
        return header;
    }

    [Fact]
    public void ARHeaderGLPost_takes_the_opposite_sides_for_a_credit_memo_and_for_voids()
    {
        Defaults();
        var invoice = Invoice("Invoice");
        var memo = Invoice("Credit Memo");

        // A credit memo takes the opposite sides from an invoice: the 110 total is credited to
        // 1200 and the 100 revenue is debited to 4000.
        Assert.Equal("Posted", logic.ARHeaderGLPost(memo.IDARHeader));
        Assert.Contains((1200, "Credit", 110m), PostedLines("ARHeader", memo.IDARHeader));
        Assert.Contains((4000, "Debit", 100m), PostedLines("ARHeader", memo.IDARHeader));

        // Voiding an invoice that was never posted still takes the reversed sides, so the 40 cost
        // credits 1200 and debits 1300.
        Assert.Equal("Posted", logic.ARHeaderGLPost(invoice.IDARHeader, Void: true));
        Assert.Contains((1200, "Credit", 110m), PostedLines("ARHeader", invoice.IDARHeader));
        Assert.Contains((1300, "Debit", 40m), PostedLines("ARHeader", invoice.IDARHeader));
    }

    [Fact]
    public void ARHeaderGLPost_with_a_void_date_posts_invoice_credit_memo_and_void_and_honours_PostToGL()
    {
        var defaults = Defaults();
        var invoice = Invoice("Invoice");
        var memo = Invoice("Credit Memo");

        // Invoice posting credits 1300 with cost 40, 4000 with revenue 100 and 2200 with tax 10.
        // It debits 1200 with the total 110 and 5000 with cost 40, so debits and credits are both
        // 150.
        Assert.Equal("Posted", logic.ARHeaderGLPost(invoice.IDARHeader, null, false));
        var lines = PostedLines("ARHeader", invoice.IDARHeader);
        Assert.Equal(new[] { (1300, "Credit", 40m), (4000, "Credit", 100m), (2200, "Credit", 10m), (1200, "Debit", 110m), (5000, "Debit", 40m) }, lines);

        Assert.Equal("Posted", logic.ARHeaderGLPost(memo.IDARHeader, null, false));
        Assert.Contains((1200, "Credit", 110m), PostedLines("ARHeader", memo.IDARHeader));

        // With a void date the invoice is posted again with every side swapped. That gives ten
        // lines, of which the last five mirror the first five.
        Assert.Equal("Posted", logic.ARHeaderGLPost(invoice.IDARHeader, new DateTime(2026, 4, 1), true));
        var all = PostedLines("ARHeader", invoice.IDARHeader);
        Assert.Equal(10, all.Count);
        Assert.Equal(new[] { (1300, "Debit", 40m), (4000, "Debit", 100m), (2200, "Debit", 10m), (1200, "Credit", 110m), (5000, "Credit", 40m) }, all.Skip(5));

        var freighted = Invoice("Invoice");
        // A Freight line of 1 × 8 at cost 5 sends its cost to 4100 rather than 1300. The debit to
        // 5000 becomes 40 + 5 = 45, while 1300 keeps only the sale cost of 40.
        Save(new ARDetail { ARHeaderID = freighted.IDARHeader, ARDetailTypeSys = "Freight", Quantity = 1, DiscountedPrice = 8m, UnitCost = 5m });
        Assert.Equal("Posted", logic.ARHeaderGLPost(freighted.IDARHeader, null, false));
        lines = PostedLines("ARHeader", freighted.IDARHeader);
        Assert.Equal(new[] { (1300, "Credit", 40m), (4100, "Credit", 5m), (5000, "Debit", 45m) }, lines.Where(l => l.Account is 1300 or 4100 or 5000));
        Assert.Equal(Side(lines, "Debit"), Side(lines, "Credit"));

        // With PostToGL off the call still answers Posted but writes no lines.
        defaults.PostToGL = false;
        db.SaveChanges();
        var other = Invoice("Invoice");
        Assert.Equal("Posted", logic.ARHeaderGLPost(other.IDARHeader, null, false));
        Assert.Empty(PostedLines("ARHeader", other.IDARHeader));
        Assert.Equal("Invoice was not found.", logic.ARHeaderGLPost(9999, null, false));
    }

    [Fact]
    public void APHeaderAccept_posts_the_grid_and_APHeaderVoid_reverses_it()
    {
        var expense = Account(5500, "Expenses");
        var payable = Account(2000, "Liabilities");
        var ap = Save(new APHeader { InvoiceNumber = "S-1", InvoiceDate = new DateTime(2026, 2, 1), InvoiceAmount = 300m, APHeaderTypeSys = "Payable", APHeaderStatusSys = "Pending" });
        // The grid supplies the accepted invoice's lines directly as Debit/Credit view models
        // rather than deriving them from the header.
        var grid = new List<IGLDetailViewModel<int>>
        {
            new GLDetailVM { GLAccountID = expense.IDGLAccount, Debit = 300m },
            new GLDetailVM { GLAccountID = payable.IDGLAccount, Credit = 300m }
        };

        Assert.True(logic.APHeaderAccept(ap.IDAPHeader, grid));
        Assert.Equal(new[] { (5500, "Debit", 300m), (2000, "Credit", 300m) }, PostedLines("APHeader", ap.IDAPHeader));
        // A liability account's balance grows with credits, so the 300 credit reads as +300.
        Assert.Equal(300m, logic.GetCurrentBalance(payable.IDGLAccount));

        Assert.Equal("Posted", logic.APHeaderVoid(ap.IDAPHeader, new DateTime(2026, 2, 10)));
        // The void posts the grid reversed, returning both accounts to zero.
        Assert.Equal(0m, logic.GetCurrentBalance(payable.IDGLAccount));
        Assert.Equal(0m, logic.GetCurrentBalance(expense.IDGLAccount));
        // An unknown AP header id makes Accept return false.
        Assert.False(logic.APHeaderAccept(9999, grid));
    }

    [Fact]
    public void GetCurrentBalance_counts_posted_lines_by_category()
    {
        var cash = Account(1000, "Assets");
        var loan = Account(2500, "Liabilities");
        // Cash is debited 500 and credited 200 (balance 500 − 200 = 300). The loan is credited 500
        // and debited 200 (balance also 300), which shows assets count debits minus credits and
        // liabilities count credits minus debits.
        logic.PostGL(DateTime.Now, "Test", 1, "x", new() { Line(cash.IDGLAccount, 500, 0), Line(loan.IDGLAccount, 0, 500) });
        logic.PostGL(DateTime.Now, "Test", 2, "x", new() { Line(loan.IDGLAccount, 200, 0), Line(cash.IDGLAccount, 0, 200) });
        // A Pending header's 1000 debit must be left out of the balance, because only posted lines
        // count.
        var pending = Save(new GLHeader { GLHeaderStatusSys = "Pending", TableName = "Test", RecordID = 3 });
        Save(new GLDetail { GLHeaderID = pending.IDGLHeader, GLAccountID = cash.IDGLAccount, GLDetailTypeSys = "Debit", Amount = 1000 });

        // An unknown account id returns a balance of 0 rather than failing.
        Assert.Equal(300m, logic.GetCurrentBalance(cash.IDGLAccount));
        Assert.Equal(300m, logic.GetCurrentBalance(loan.IDGLAccount));
        Assert.Equal(0m, logic.GetCurrentBalance(9999));
    }

    [Fact]
    public async Task Account_number_lookups()
    {
        var bank = Save(new GLAccount { AccountNumber = 1010, Segment1 = "01", Description = "Bank", GLCategorySys = "Assets" });
        // The checking row's NextCheck number is expected back as the string "101" from the
        // account lookup.
        Save(new GLChecking { GLAccountID = bank.IDGLAccount, NextCheck = 101 });

        var valid = await logic.GLAccountNumberValid("1010");
        Assert.True(valid.IsValid);
        Assert.Null(valid.Error);
        // "101" is only a prefix of 1010 and must not match.
        var invalid = await logic.GLAccountNumberValid("101");
        Assert.False(invalid.IsValid);
        Assert.Equal("Account number is invalid!", invalid.Error);

        // The lookup takes the formatted "number-segment" form and returns the id, the formatted
        // number and the next check number.
        var found = await logic.GetGLAccountIDFromAccountNumber("1010-01");
        Assert.Equal(bank.IDGLAccount, found.GLAccountID);
        Assert.Equal("1010-01", found.GLAccountNumber);
        Assert.Equal("101", found.NextCheck);
        Assert.Null((await logic.GetGLAccountIDFromAccountNumber("7777")).GLAccountID);
    }
}

public class GLJournalTests : TestDatabase
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with its own cash and sales
    /// accounts from the constructor.
    /// </summary>
    private readonly GLHeaderLogic journal;
    private readonly GLAccount cash, sales;

    public GLJournalTests()
    {
        journal = new GLHeaderLogic(db, logic);
        cash = Account(1000, "Assets");
        sales = Account(4000, "Revenue");
    }

    /// <summary>
    /// Adds a header dated 2026-06-01, saves each requested line against it, asserting that each
    /// save returns an id, and then reloads the header so the caller sees the stored state.
    /// </summary>
    private async Task<GLHeaderVM> Entry(params (int Account, string Type, decimal Amount)[] lines)
    {
        var vm = journal.NewGLHeader<GLHeaderVM>();
        vm.Description = "Manual entry";
        vm.PostDate = new DateTime(2026, 6, 1);
        var id = (await journal.AddGLHeader(vm)).Value;
        foreach (var line in lines)
        {
            var detail = journal.NewGLDetail<GLDetailVM>(id);
            detail.GLAccountID = line.Account;
            detail.GLDetailTypeSys = line.Type;
            detail.Amount = line.Amount;
            Assert.NotNull(await journal.SaveGLDetail(detail));
        }
        return (GLHeaderVM)await journal.GetGLHeader<GLHeaderVM>(id);
    }

    [Fact]
    public async Task Journal_entry_is_added_edited_posted_reversed_and_copied()
    {
        var vm = await Entry((cash.IDGLAccount, "Debit", 50m), (sales.IDGLAccount, "Credit", 50m));
        // A newly added entry stays Pending and editable until a POST action is applied.
        Assert.Equal("Pending", vm.GLHeaderStatusSys);
        Assert.True(vm.HasEdit);

        vm.Description = "Edited entry";
        Assert.Equal(vm.IDGLHeader, await journal.SaveGLHeader(vm));
        // Passing "POST" saves and posts in one call, so the edited description and the Posted
        // status land together.
        Assert.Equal(vm.IDGLHeader, await journal.SaveGLHeader(vm, "POST"));
        using (var read = Reread())
        {
            var stored = read.Set<GLHeader>().Single();
            Assert.Equal(("Posted", "Edited entry"), (stored.GLHeaderStatusSys, stored.Description));
        }
        Assert.Equal(50m, logic.GetCurrentBalance(cash.IDGLAccount));

        // "REVERSE" creates a new Pending header prefixed "Reversed: " whose lines swap Debit and
        // Credit. The original entry keeps its two lines unchanged.
        var reverseId = (await journal.SaveGLHeader(vm, "REVERSE")).Value;
        Assert.NotEqual(vm.IDGLHeader, reverseId);
        using (var read = Reread())
        {
            var reversal = read.Set<GLHeader>().Single(h => h.IDGLHeader == reverseId);
            Assert.Equal(("Pending", "Reversed: Edited entry"), (reversal.GLHeaderStatusSys, reversal.Description));
            var lines = read.Set<GLDetail>().Where(d => d.GLHeaderID == reverseId).OrderBy(d => d.IDGLDetail).Select(d => new { d.GLAccountID, d.GLDetailTypeSys, d.Amount }).ToList();
            Assert.Equal(new[] { new { GLAccountID = cash.IDGLAccount, GLDetailTypeSys = "Credit", Amount = 50m }, new { GLAccountID = sales.IDGLAccount, GLDetailTypeSys = "Debit", Amount = 50m } }, lines);
            Assert.Equal(2, read.Set<GLDetail>().Count(d => d.GLHeaderID == vm.IDGLHeader));
        }

        // Copying produces another Pending header with the same number of lines.
        var copyId = journal.CopyGLHeader(vm.IDGLHeader).Value;
        using (var read = Reread())
        {
            Assert.Equal("Pending", read.Set<GLHeader>().Single(h => h.IDGLHeader == copyId).GLHeaderStatusSys);
            Assert.Equal(2, read.Set<GLDetail>().Count(d => d.GLHeaderID == copyId));
        }
    }

    [Fact]
    public async Task POST_is_refused_for_an_unbalanced_or_one_line_entry()
    {
        var unbalanced = await Entry((cash.IDGLAccount, "Debit", 50m), (sales.IDGLAccount, "Credit", 40m));
        // A failed POST returns null and leaves the entry Pending. The single-line entry is
        // refused even though it has no opposing amount to compare.
        Assert.Null(await journal.SaveGLHeader(unbalanced, "POST"));
        var oneLine = await Entry((cash.IDGLAccount, "Debit", 50m));
        Assert.Null(await journal.SaveGLHeader(oneLine, "POST"));
        using var read = Reread();
        Assert.All(read.Set<GLHeader>(), h => Assert.Equal("Pending", h.GLHeaderStatusSys));
    }

    [Fact]
    public async Task Delete_keeps_a_posted_entry_and_removes_a_pending_one_with_its_lines()
    {
        var posted = await Entry((cash.IDGLAccount, "Debit", 50m), (sales.IDGLAccount, "Credit", 50m));
        await journal.SaveGLHeader(posted, "POST");
        var pending = await Entry((cash.IDGLAccount, "Debit", 20m), (sales.IDGLAccount, "Credit", 20m));

        // Deleting a posted entry answers "Pending" and keeps the header and its two lines. Only
        // the pending entry and its lines are removed.
        Assert.Equal("Pending", await journal.DeleteGLHeader(posted.IDGLHeader));
        Assert.Equal("OK", await journal.DeleteGLHeader(pending.IDGLHeader));
        Assert.Equal("NOTFOUND", await journal.DeleteGLHeader(pending.IDGLHeader));
        using var read = Reread();
        Assert.Equal(posted.IDGLHeader, read.Set<GLHeader>().Single().IDGLHeader);
        Assert.Equal(2, read.Set<GLDetail>().Count());
    }

    [Fact]
    public async Task Detail_lines_are_read_edited_and_deleted()
    {
        var entry = await Entry((cash.IDGLAccount, "Debit", 50m));
        var id = Reread().Set<GLDetail>().Single().IDGLDetail;

        var detail = await journal.GetGLDetail<GLDetailVM>(id);
        // Reading a detail joins the account's number and description. With no segment, the number
        // is the bare "1000".
        Assert.Equal(("1000", "Account 1000", 50m), (detail.GLAccountNumber, detail.GLAccountDescription, detail.Amount));
        detail.Amount = 75m;
        Assert.Equal(id, await journal.SaveGLDetail(detail));
        Assert.Equal(75m, Reread().Set<GLDetail>().Single().Amount);
        // A detail with no account and no amount is refused with null.
        Assert.Null(await journal.SaveGLDetail(new GLDetailVM { GLHeaderID = entry.IDGLHeader }));

        Assert.Equal("OK", await journal.DeleteGLDetail(id));
        Assert.Equal("NOTFOUND", await journal.DeleteGLDetail(id));
        // Unlike DeleteGLDetail, which answers NOTFOUND, GetGLDetail throws once the line is gone.
        await Assert.ThrowsAsync<RecordNotFoundException>(() => journal.GetGLDetail<GLDetailVM>(id));
    }
}

public class GLAccountTests : TestDatabase
{
    [Fact]
    public async Task Accounts_are_added_read_with_balance_saved_and_deleted_and_duplicates_refused()
    {
        var accounts = new GLAccountLogic(db, logic);
        var vm = accounts.NewGLAccount<GLAccountVM>();
        // A new account defaults to Active.
        Assert.True(vm.Active);
        vm.AccountNumber = 1000; vm.Segment1 = "01"; vm.Description = "Cash"; vm.GLCategorySys = "Assets"; vm.GLSubcategoryCode = "CASH";
        var id = (await accounts.AddGLAccount(vm)).Value;

        var duplicate = new GLAccountVM { AccountNumber = 1000, Segment1 = "01", Description = "Other", GLCategorySys = "Assets", GLSubcategoryCode = "CASH" };
        // An account number and segment that are already taken are refused, and so is an account
        // with no description.
        Assert.Null(await accounts.AddGLAccount(duplicate));
        Assert.Null(await accounts.AddGLAccount(new GLAccountVM { AccountNumber = 1001, GLCategorySys = "Assets", GLSubcategoryCode = "CASH" }));

        var other = Account(4000, "Revenue");
        var line = new GLDetailViewModelWrapper<int>(db.GLDetail.New()) { Debit = 25 };
        line.GLDetail.GLAccountID = id;
        var line2 = new GLDetailViewModelWrapper<int>(db.GLDetail.New()) { Credit = 25 };
        line2.GLDetail.GLAccountID = other.IDGLAccount;
        // Posting a 25 debit to the new account makes CurrentBalance 25 when it is read back.
        logic.PostGL(DateTime.Now, "Test", 1, "x", new() { line, line2 });

        var read = (GLAccountVM)await accounts.GetGLAccount<GLAccountVM>(id);
        Assert.Equal(("Cash", 25m), (read.Description, read.CurrentBalance));
        read.Description = "Cash on hand";
        Assert.Equal(id, await accounts.SaveGLAccount(read));
        Assert.Equal("Cash on hand", Reread().Set<GLAccount>().Single(a => a.IDGLAccount == id).Description);
        // Clearing the segment and renumbering to 4000 collides with the existing account 4000, so
        // the save is refused.
        read.Segment1 = null; read.AccountNumber = 4000;
        Assert.Null(await accounts.SaveGLAccount(read));

        // An account with posted lines is kept and answers DETAILS. An account without lines
        // deletes normally.
        Assert.Equal("DETAILS", await accounts.DeleteGLAccount(id));
        var unused = (await accounts.AddGLAccount(new GLAccountVM { AccountNumber = 3000, Description = "Unused", GLCategorySys = "Equity", GLSubcategoryCode = "EQ" })).Value;
        Assert.Equal("OK", await accounts.DeleteGLAccount(unused));
        Assert.Equal("NOTFOUND", await accounts.DeleteGLAccount(unused));
    }
}

public class GLPeriodTests : TestDatabase
{
    private readonly GLPeriodLogic periods;

    public GLPeriodTests() => periods = new GLPeriodLogic(db, logic);

    /// <summary>
    /// Creates a period from the given fields, with a "year-period" description, and returns the
    /// new id or null if the period is refused.
    /// </summary>
    private Task<int?> Add(string year, string period, DateTime start, DateTime end)
    {
        var vm = periods.NewGLPeriod<GLPeriodVM>();
        (vm.FiscalYear, vm.FiscalPeriod, vm.StartDate, vm.EndDate, vm.Description) = (year, period, start, end, $"{year}-{period}");
        return periods.AddGLPeriod(vm);
    }

    [Fact]
    public async Task Periods_are_added_edited_deleted_and_copied_into_the_next_year()
    {
        var jan = (await Add("2025", "01", new DateTime(2025, 1, 1), new DateTime(2025, 1, 31))).Value;
        var feb = (await Add("2025", "02", new DateTime(2025, 2, 1), new DateTime(2025, 2, 28))).Value;

        var edited = new GLPeriodVM();
        // The stored entity's properties are copied onto a view model so that it can be edited and
        // saved.
        Talrenia.Common.Helpers.Reflection.ReflectionCopy(await periods.GetGLPeriod<GLPeriod>(feb), edited);
        edited.Description = "February";
        Assert.Equal(feb, await periods.SaveGLPeriod(edited));
        Assert.Equal("February", Reread().Set<GLPeriod>().Single(p => p.IDGLPeriod == feb).Description);

        // AddYear copies the latest fiscal year's periods one year forward under the next label.
        // February's end moves to 2026-02-28.
        Assert.Equal("OK", await periods.AddYear());
        using (var read = Reread())
        {
            var next = read.Set<GLPeriod>().Where(p => p.FiscalYear == "2026").OrderBy(p => p.StartDate).ToList();
            Assert.Equal(new DateTime?[] { new DateTime(2026, 1, 1), new DateTime(2026, 2, 1) }, next.Select(p => p.StartDate));
            Assert.Equal(new DateTime(2026, 2, 28), next[1].EndDate);
        }

        Assert.Equal("OK", await periods.DeleteGLPeriod(jan));
        Assert.Equal("NOTFOUND", await periods.DeleteGLPeriod(jan));
    }

    [Fact]
    public async Task A_fiscal_year_from_July_to_June_is_copied_under_the_next_label()
    {
        // The fiscal year labelled 2025 runs from July 2024 to June 2025. Its copy is labelled
        // 2026 with dates shifted one year, to 2025-07-01 and 2026-06-01, and the 2025 periods
        // stay in place.
        await Add("2025", "01", new DateTime(2024, 7, 1), new DateTime(2024, 7, 31));
        await Add("2025", "12", new DateTime(2025, 6, 1), new DateTime(2025, 6, 30));

        Assert.Equal("OK", await periods.AddYear());

        var next = Reread().Set<GLPeriod>().Where(p => p.FiscalYear == "2026").OrderBy(p => p.StartDate).ToList();
        Assert.Equal(new DateTime?[] { new DateTime(2025, 7, 1), new DateTime(2026, 6, 1) }, next.Select(p => p.StartDate));
        Assert.Equal(2, Reread().Set<GLPeriod>().Count(p => p.FiscalYear == "2025"));
    }

    [Fact]
    public async Task Overlapping_duplicate_or_inverted_periods_are_refused()
    {
        await Add("2025", "01", new DateTime(2025, 1, 1), new DateTime(2025, 1, 31));
        var feb = (await Add("2025", "02", new DateTime(2025, 2, 1), new DateTime(2025, 2, 28))).Value;

        // Refused in turn are a period inside January, one overlapping January's start, one
        // spanning January and February, a repeat of year 2025 period 02, and one whose end
        // precedes its start.
        Assert.Null(await Add("2025", "03", new DateTime(2025, 1, 15), new DateTime(2025, 3, 15)));
        Assert.Null(await Add("2025", "03", new DateTime(2024, 12, 1), new DateTime(2025, 1, 10)));
        Assert.Null(await Add("2025", "03", new DateTime(2024, 12, 15), new DateTime(2025, 3, 15)));
        Assert.Null(await Add("2025", "02", new DateTime(2025, 3, 1), new DateTime(2025, 3, 31)));
        Assert.Null(await Add("2025", "03", new DateTime(2025, 4, 30), new DateTime(2025, 4, 1)));

        var edited = new GLPeriodVM();
        Talrenia.Common.Helpers.Reflection.ReflectionCopy(await periods.GetGLPeriod<GLPeriod>(feb), edited);
        // Renaming February to period 01 duplicates January's year and period, so the save is
        // refused and the count stays at two.
        edited.FiscalPeriod = "01";
        Assert.Null(await periods.SaveGLPeriod(edited));
        Assert.Equal(2, Reread().Set<GLPeriod>().Count());
    }
}

public class GLDistributionTests : TestDatabase
{
    [Fact]
    public async Task Distribution_header_saves_only_when_its_lines_sum_to_100()
    {
        var distributions = new GLDistributionLogic(db, logic);
        var rent = Account(6000, "Expenses");
        var power = Account(6100, "Expenses");

        // The header starts with no lines, and adding it is allowed in that state.
        var header = distributions.NewGLDistributionHeader<GLDistributionHeader>();
        header.Description = "Overheads";
        header.Active = true;
        var id = (await distributions.AddGLDistributionHeader(header)).Value;

        var first = distributions.NewGLDistributionDetail<GLDistributionDetailVM>(id);
        first.GLAccountID = rent.IDGLAccount;
        first.Percentage = 60;
        var firstId = (await distributions.SaveGLDistributionDetail(first)).Value;
        // A detail with no account or percentage is refused.
        Assert.Null(await distributions.SaveGLDistributionDetail(distributions.NewGLDistributionDetail<GLDistributionDetailVM>(id)));

        var edit = new GLDistributionHeader { IDGLDistributionHeader = id, Description = "Overheads 2026", Active = true };
        // The lines total only 60 percent here, so the header save is not applied and the
        // description stays "Overheads".
        await distributions.SaveGLDistributionHeader(edit);
        Assert.Equal("Overheads", Reread().Set<GLDistributionHeader>().Single().Description);

        var second = distributions.NewGLDistributionDetail<GLDistributionDetailVM>(id);
        second.GLAccountID = power.IDGLAccount;
        second.Percentage = 40;
        // 60 + 40 brings the total to 100, after which the header edit is stored.
        await distributions.SaveGLDistributionDetail(second);
        edit.Description = "Overheads 2027";
        await distributions.SaveGLDistributionHeader(edit);
        Assert.Equal("Overheads 2027", Reread().Set<GLDistributionHeader>().Single().Description);
        Assert.Equal("Overheads 2027", (await distributions.GetGLDistributionHeader<GLDistributionHeader>(id)).Description);

        var detail = await distributions.GetGLDistributionDetail<GLDistributionDetailVM>(firstId);
        Assert.Equal(("6000", 60m), (detail.GLAccountNumber, detail.Percentage));
        Assert.Equal("OK", await distributions.DeleteGLDistributionDetail(firstId));
        // A deleted detail cannot be read back. Get throws instead of returning null.
        await Assert.ThrowsAsync<RecordNotFoundException>(() => distributions.GetGLDistributionDetail<GLDistributionDetailVM>(firstId));
        // The header is deleted while its 40 percent line still exists, and that line is removed
        // with it.
        Assert.Equal("OK", await distributions.DeleteGLDistributionHeader(id));
        Assert.Equal("NOTFOUND", await distributions.DeleteGLDistributionHeader(id));
        Assert.Empty(Reread().Set<GLDistributionDetail>());
    }
}
