/*
 * Exercises purchase order receiving, purchase order totals, supplier figures, the accounts
 * payable invoice lifecycle and check payments against a test database. Two thin subclasses close
 * the generic payable and payment logic bases over int keys. PurchasingTestBase seeds defaults, a
 * net-30 term with a 2% discount for 10 days, and one supplier for each test instance, and Payable
 * saves invoices for that supplier. Each test calls the logic, then reads stored rows and posted
 * GL lines back to check quantities, costs, statuses and balances. CashPaymentTests also seeds a
 * checking record whose next check number 1001 the payment tests expect.
 */
using Talrenia.Accounting.Helpers.Purchases;
using Talrenia.Accounting.ViewModels.APApproval;
using Talrenia.Accounting.ViewModels.GLHeader;

namespace Talrenia.Accounting.Tests;

using Company = Talrenia.Accounting.Data.Entities.Company;

/// <summary>
/// Concrete payable logic with int keys, so the generic base can be constructed directly in tests.
/// </summary>
public class APHeaderLogic : BaseAPHeaderLogic<int>
{
    /// <summary>
    /// Shares the test's db and AccountingLogic, so postings land where the assertions read them.
    /// </summary>
    public APHeaderLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic) : base(db, logic) { }
}

public class CashPaymentLogic : BaseCashPaymentHeaderLogic<int>
{
    public CashPaymentLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic) : base(db, logic) { }
}

/// <summary>A caller's accounting logic whose AP ledger posting is refused.</summary>
public class RefusingAPPostLogic : AccountingLogic
{
    public RefusingAPPostLogic(Data.IAccountingDbContext<int> db) : base(db) { }
    /// <summary>
    /// Always refuses the AP ledger posting, letting a test check that AcceptAPHeader reports ERROR
    /// and leaves the invoice Pending when posting fails.
    /// </summary>
    public override bool APHeaderAccept(int IDAPHeader, IList<IGLDetailViewModel<int>> grid) => false;
}

/// <summary>
/// Each derived test gets fresh defaults, one payment term and one supplier from this constructor.
/// </summary>
public abstract class PurchasingTestBase : TestDatabase
{
    protected readonly ApplicationDefault defaults;
    protected readonly Company supplier;
    protected readonly PaymentTerm net30;

    protected PurchasingTestBase()
    {
        defaults = Defaults();
        // DueDays 30, DiscountDays 10 and DiscountRate 2 give the worked discounts below, e.g. 2%
        // of 500 = 10 due ten days after the invoice date.
        net30 = Save(new PaymentTerm { Description = "Net 30, 2% 10 days", TermTypeSys = "Days", DueDays = 30, DiscountDays = 10, DiscountRate = 2 });
        supplier = Save(new Company { CompanyNumber = "S-1", CompanyName = "Supplier One", Address1 = "1 Mill Road", City = "Leeds", PaymentTermID = net30.IDPaymentTerm });
    }

    /// <summary>
    /// Saves an invoice for the supplier dated today. InvoiceNumber embeds the amount, so "INV-600"
    /// is the 600 invoice; status and type default to an accepted payable.
    /// </summary>
    protected APHeader Payable(decimal amount, string status = "Accepted", string type = "Payable")
        => Save(new APHeader { APHeaderTypeSys = type, APHeaderStatusSys = status, PayToCompanyID = supplier.IDCompany, InvoiceNumber = "INV-" + amount, InvoiceDate = DateTime.Today, InvoiceAmount = amount, PaymentTermID = net30.IDPaymentTerm });
}

public class PurchaseOrderTests : PurchasingTestBase
{
    [Fact]
    public async Task Receiving_a_purchase_order_line_in_two_parts()
    {
        var widget = Save(new ItemMaster { ItemNumber = "W-1", LotSerialTypeSys = "None", Stocking = true });
        var po = Save(new POHeader { POHeaderTypeSys = "Purchase Order", POHeaderStatusSys = "Accepted", POToCompanyID = supplier.IDCompany, OrderDate = DateTime.Today });
        var line = Save(new PODetail { POHeaderID = po.IDPOHeader, ItemMasterID = widget.IDItemMaster, PODetailTypeSys = "Purchase", Quantity = 10, Cost = 5m, LineNumber = 1 });
        // Before any receipt the open order value is 10 units × 5 = 50, and 10 units are on order.
        Assert.Equal((50m, 10m), (logic.GetOpenPurchaseOrders(supplier.IDCompany), logic.GetItemOnPurchaseOrders(widget.IDItemMaster)));

        // Quantity stays the ordered 10 in every call; only ReceivedQuantity and Cost change, so
        // each call posts a partial receipt against the same line.
        POReceiptVM Receipt(decimal quantity, decimal cost) => new() { IDPODetail = line.IDPODetail, ItemMasterID = widget.IDItemMaster, PODetailTypeSys = "Purchase", Quantity = 10, Cost = cost, LineNumber = 1, ReceivedQuantity = quantity, LocationCode = "MAIN", Store = "S1", Bin = "B1" };
        Assert.Equal("Posted", await logic.POHeaderReceiptPosting(po.IDPOHeader, false, new List<POReceiptVM> { Receipt(4, 5m) }));

        // After receiving 4 at cost 5 the location holds 4 and the average cost is 5.
        Assert.Equal((4m, 5m), (Reread().Set<ItemLocation>().Single().Quantity, Reread().Set<ItemMaster>().Single().AverageCost));
        Assert.Equal("Partial", Reread().Set<POHeader>().Single().POHeaderStatusSys);
        // The receipt posts 4 × 5 = 20 as a debit to account 1300 and a credit to account 2010.
        Assert.Equal(new[] { (1300, "Debit", 20m), (2010, "Credit", 20m) }, PostedLines("poheader", po.IDPOHeader));
        // Six units remain open: 6 × 5 = 30 in value and 6 on order.
        Assert.Equal((30m, 6m), (logic.GetOpenPurchaseOrders(supplier.IDCompany), logic.GetItemOnPurchaseOrders(widget.IDItemMaster)));

        Assert.Equal("Posted", await logic.POHeaderReceiptPosting(po.IDPOHeader, false, new List<POReceiptVM> { Receipt(6, 6m) }));
        using var read = Reread();
        // The average cost is weighted by quantity: (4 × 5 + 6 × 6) / 10 = 56 / 10 = 5.6, while
        // LastCost takes the latest receipt's 6.
        Assert.Equal((10m, 5.6m, 6m), (read.Set<ItemLocation>().Single().Quantity, read.Set<ItemMaster>().Single().AverageCost, read.Set<ItemMaster>().Single().LastCost));
        Assert.Equal("Complete", read.Set<POHeader>().Single().POHeaderStatusSys);
        // Each receipt writes its own "PO" item transaction in posting order.
        Assert.Equal(new[] { ("PO", 4m), ("PO", 6m) }, read.Set<ItemTransaction>().OrderBy(t => t.IDItemTransaction).AsEnumerable().Select(t => (t.ItemTransactionTypeSys, t.Quantity)));
        Assert.Equal((0m, 0m), (logic.GetOpenPurchaseOrders(supplier.IDCompany), logic.GetItemOnPurchaseOrders(widget.IDItemMaster)));

        var back = Save(new POHeader { POHeaderTypeSys = "Purchase Return", POHeaderStatusSys = "Accepted", POToCompanyID = supplier.IDCompany, OrderDate = DateTime.Today });
        var returnLine = Save(new PODetail { POHeaderID = back.IDPOHeader, ItemMasterID = widget.IDItemMaster, PODetailTypeSys = "Return", Quantity = 3, Cost = 5m, LineNumber = 1 });
        Assert.Equal("Posted", await logic.POHeaderReceiptPosting(back.IDPOHeader, false, new List<POReceiptVM> { new() { IDPODetail = returnLine.IDPODetail, ItemMasterID = widget.IDItemMaster, PODetailTypeSys = "Return", Quantity = 3, Cost = 5m, LineNumber = 1, ReceivedQuantity = 1, LocationCode = "MAIN", Store = "S1", Bin = "B1" } }));
        // The return line received 1 of 3, and the open figures turn negative: −10 and −2,
        // matching the two unreceived return units at cost 5.
        Assert.Equal((-10m, -2m), (logic.GetOpenPurchaseOrders(supplier.IDCompany), logic.GetItemOnPurchaseOrders(widget.IDItemMaster)));
    }

    [Fact]
    public async Task A_received_serial_can_be_returned_but_not_received_again()
    {
        var serial = Save(new ItemMaster { ItemNumber = "SN-ITEM", LotSerialTypeSys = "SerialReceipt", Stocking = true });
        var po = Save(new POHeader { POHeaderTypeSys = "Purchase Order", POHeaderStatusSys = "Accepted", OrderDate = DateTime.Today });
        var serialLine = Save(new PODetail { POHeaderID = po.IDPOHeader, ItemMasterID = serial.IDItemMaster, PODetailTypeSys = "Purchase", Quantity = 1, Cost = 100m });
        POReceiptVM SerialReceipt(PODetail line, string type) => new() { IDPODetail = line.IDPODetail, ItemMasterID = serial.IDItemMaster, PODetailTypeSys = type, Cost = 100m, LineNumber = 1, ReceivedQuantity = 1, LocationCode = "MAIN", SerialNumber = "SN-1" };
        // Passing null instead of false for the second argument is also accepted here.
        Assert.Equal("Posted", await logic.POHeaderReceiptPosting(po.IDPOHeader, null, new List<POReceiptVM> { SerialReceipt(serialLine, "Purchase") }));

        var back = Save(new POHeader { POHeaderTypeSys = "Purchase Return", POHeaderStatusSys = "Accepted", OrderDate = DateTime.Today });
        var returnLine = Save(new PODetail { POHeaderID = back.IDPOHeader, ItemMasterID = serial.IDItemMaster, PODetailTypeSys = "Return", Quantity = 1, Cost = 100m });
        // Returning the same serial through a return order is allowed, and the location quantity
        // nets to 0.
        Assert.Equal("Posted", await logic.POHeaderReceiptPosting(back.IDPOHeader, null, new List<POReceiptVM> { SerialReceipt(returnLine, "Return") }));
        Assert.Equal(0m, Reread().Set<ItemLocation>().Single().Quantity);
        // Receiving serial SN-1 again on the original order is refused with this exact message,
        // even though it was returned.
        Assert.Equal("Serial Number already exists, Receipt failed on serialized Item: \"SN-ITEM\" on Line Number 0", await logic.POHeaderReceiptPosting(po.IDPOHeader, null, new List<POReceiptVM> { SerialReceipt(serialLine, "Purchase") }));
    }

    [Fact]
    public async Task A_non_stocking_line_after_a_stocking_lot_line_records_no_location_or_lot()
    {
        // The lot-controlled stocking item comes first and the non-stocking service second, so
        // location and lot data must not carry over to the next line.
        var lot = Save(new ItemMaster { ItemNumber = "L-1", LotSerialTypeSys = "LotReceipt", Stocking = true });
        var service = Save(new ItemMaster { ItemNumber = "SVC", LotSerialTypeSys = "None", Stocking = false });
        var po = Save(new POHeader { POHeaderTypeSys = "Purchase Order", POHeaderStatusSys = "Accepted", OrderDate = DateTime.Today });
        var lotLine = Save(new PODetail { POHeaderID = po.IDPOHeader, ItemMasterID = lot.IDItemMaster, PODetailTypeSys = "Purchase", Quantity = 2, Cost = 3m });
        var serviceLine = Save(new PODetail { POHeaderID = po.IDPOHeader, ItemMasterID = service.IDItemMaster, PODetailTypeSys = "Purchase", Quantity = 1, Cost = 40m });

        var receipt = new List<POReceiptVM>
        {
            new() { IDPODetail = lotLine.IDPODetail, ItemMasterID = lot.IDItemMaster, PODetailTypeSys = "Purchase", Cost = 3m, LineNumber = 1, ReceivedQuantity = 2, LocationCode = "MAIN", LotNumber = "LOT-1" },
            new() { IDPODetail = serviceLine.IDPODetail, ItemMasterID = service.IDItemMaster, PODetailTypeSys = "Purchase", Cost = 40m, LineNumber = 2, ReceivedQuantity = 1 }
        };
        Assert.Equal("Posted", await logic.POHeaderReceiptPosting(po.IDPOHeader, null, receipt));

        using var read = Reread();
        var lotTransaction = read.Set<ItemTransaction>().Single(t => t.RecordID == lotLine.IDPODetail);
        // The stocking lot line gets a location and points at the lot row created for LOT-1.
        Assert.NotNull(lotTransaction.ItemLocationID);
        Assert.Equal(read.Set<ItemLotSerial>().Single(l => l.LotNumber == "LOT-1").IDItemLotSerial, lotTransaction.ItemLotSerialID);
        var serviceTransaction = read.Set<ItemTransaction>().Single(t => t.RecordID == serviceLine.IDPODetail);
        // The non-stocking line records neither a location nor a lot.
        Assert.Equal(((int?)null, (int?)null), (serviceTransaction.ItemLocationID, serviceTransaction.ItemLotSerialID));
        // Both lines are fully received, so the order is Complete.
        Assert.Equal("Complete", read.Set<POHeader>().Single().POHeaderStatusSys);

        // Clearing the lot number makes the lot line invalid. Reordering puts the valid service
        // line first, so the count check below shows that line's transaction was not kept when the
        // later line failed.
        receipt[0].LotNumber = null;
        var transactions = Reread().Set<ItemTransaction>().Count();
        Assert.Equal("Missing lot number, Receipt failed on lot controlled Item: \"L-1\" on Line Number 1", await logic.POHeaderReceiptPosting(po.IDPOHeader, null, new List<POReceiptVM> { receipt[1], receipt[0] }));
        Assert.Equal(transactions, Reread().Set<ItemTransaction>().Count());
        // An unknown order id returns a failure string instead of throwing.
        Assert.Equal("Failure: Purchase order was not found.", await logic.POHeaderReceiptPosting(9999, null, receipt));
    }

    [Fact]
    public void Purchase_order_totals_and_supplier_figures()
    {
        var po = Save(new POHeader { POHeaderTypeSys = "Purchase Order", POHeaderStatusSys = "Pending", TaxRate = 10m, OrderDate = DateTime.Today });
        Save(new PODetail { POHeaderID = po.IDPOHeader, PODetailTypeSys = "Purchase", Quantity = 10, Cost = 5m });
        Save(new PODetail { POHeaderID = po.IDPOHeader, PODetailTypeSys = "Return", Quantity = 1, Cost = 5m, TaxExempt = true });
        Save(new PODetail { POHeaderID = po.IDPOHeader, PODetailTypeSys = "Freight", Quantity = 1, Cost = 7m });
        Assert.Equal("OK", logic.CalculatePurchaseOrderTotals(po.IDPOHeader));
        var stored = Reread().Set<POHeader>().Single();
        // Tax is 10% of the taxable purchase 10 × 5 = 50, so 5. The total 57 equals 50 − 5 (exempt
        // return) + 7 (freight) + 5 (tax).
        Assert.Equal((57m, 5m, 7m), (stored.TotalAmount, stored.TaxTotal, stored.FreightTotal));
        // An unknown order id returns "ERROR".
        Assert.Equal("ERROR", logic.CalculatePurchaseOrderTotals(9999));

        Payable(600);
        var paid = Payable(300, "Complete");
        Payable(100, type: "Debit Memo");
        Payable(999, "Pending");
        var partlyPaid = Payable(200);
        // The partly paid invoice has 50 applied and 4 discounted, leaving 200 − 50 − 4 = 146
        // open.
        partlyPaid.AppliedAmount = 50;
        partlyPaid.DiscountAmount = 4;
        db.SaveChanges();
        // 600 + 300 + 200 − 100 = 1000: the debit memo reduces purchases, and the pending 999 is
        // left out.
        Assert.Equal(1000m, logic.GetYTDPurchases(supplier.IDCompany));
        // Only open amounts count: 600 + 146 − 100 = 646. The complete 300 and the pending 999 are
        // excluded.
        Assert.Equal(646m, logic.GetSupplierBalance(supplier.IDCompany));

        var discount = logic.GetPurchaseDiscount(net30.IDPaymentTerm, new DateTime(2026, 5, 1), 1000m);
        // With net30, the discount date is 1 May + 10 days, and the amount is 2% of 1000 = 20.
        Assert.Equal((new DateTime(2026, 5, 11), 20m), (discount.DiscountDate.Value, discount.DiscountAmount));
    }
}

public class PayablesTests : PurchasingTestBase
{
    [Fact]
    public async Task AP_invoice_is_added_with_its_discount_accepted_voided_and_deleted_only_while_pending()
    {
        var payables = new APHeaderLogic(db, logic);
        var expense = Account(5500, "Expenses");
        // A new invoice view model defaults to a pending payable.
        var vm = payables.NewAPHeader<APHeaderVM>();
        Assert.Equal(("Payable", "Pending"), (vm.APHeaderTypeSys, vm.APHeaderStatusSys));
        (vm.PayToCompanyID, vm.PaymentTermID, vm.InvoiceNumber, vm.InvoiceAmount, vm.DiscountableAmount, vm.InvoiceDate) = (supplier.IDCompany, net30.IDPaymentTerm, "A-1", 500m, 500m, new DateTime(2026, 4, 1));
        var added = await payables.AddAPHeader(vm);
        // AddAPHeader derives the discount from the term: 1 April + 10 days, and 2% of the 500
        // discountable amount = 10.
        Assert.Equal((new DateTime(2026, 4, 11), 10m), (added.DiscountDate.Value, added.DiscountAmount));

        var read = await payables.GetAPHeader<APHeaderVM>(added.IDAPHeader);
        // The read-back view fills supplier number, name and address from the pay-to company, and
        // the subtotal equals the invoice amount.
        Assert.Equal(("S-1", "Supplier One", "1 Mill Road", 500m), (read.PayToCompanyNumber, read.PayToName, read.PayToAddress1, read.SubtotalAmount));
        read.DiscountableAmount = 400m;
        // Saving recalculates the discount from the new discountable amount: 2% of 400 = 8.
        Assert.Equal(8m, (await payables.SaveAPHeader(read)).DiscountAmount);

        var grid = new List<IGLDetailViewModel<int>>
        {
            new GLDetailVM { GLAccountID = expense.IDGLAccount, Debit = 500m },
            new GLDetailVM { GLAccountID = defaults.APGLAccountID.Value, Credit = 500m }
        };
        // Accepting with a balanced 500 grid posts 500 to the AP account and marks the invoice
        // Accepted.
        Assert.Equal("OK", payables.AcceptAPHeader(read, grid).status);
        Assert.Equal("Accepted", Reread().Set<APHeader>().Single().APHeaderStatusSys);
        Assert.Equal(500m, logic.GetCurrentBalance(defaults.APGLAccountID.Value));
        // An accepted invoice cannot be deleted; DeleteAPHeader reports NotPending.
        Assert.Equal("NotPending", (await payables.DeleteAPHeader(added.IDAPHeader)).status);

        // The view model's status and VoidDate are set before voiding; voiding posts the reversal
        // and brings the AP balance back to 0.
        read.APHeaderStatusSys = "Accepted";
        read.VoidDate = new DateTime(2026, 4, 20);
        Assert.Equal("OK", (await payables.VoidAPHeader(read)).status);
        Assert.Equal("Void", Reread().Set<APHeader>().Single().APHeaderStatusSys);
        Assert.Equal(0m, logic.GetCurrentBalance(defaults.APGLAccountID.Value));

        var pending = Payable(80, "Pending");
        Save(new APPOLink { APHeaderID = pending.IDAPHeader, InvoiceQuantity = 1 });
        var stale = await payables.GetAPHeader<APHeaderVM>(pending.IDAPHeader);
        // The refusing logic rejects the posting, so accepting returns ERROR and the stored status
        // stays Pending.
        Assert.Equal("ERROR", new APHeaderLogic(db, new RefusingAPPostLogic(db)).AcceptAPHeader(stale, grid).status);
        Assert.Equal("Pending", Reread().Set<APHeader>().Single(a => a.IDAPHeader == pending.IDAPHeader).APHeaderStatusSys);
        (stale.APHeaderStatusSys, stale.VoidDate) = ("Accepted", DateTime.Today);
        // The view model claims Accepted, but the stored invoice is still Pending, and the void
        // reports Failed.
        Assert.Equal("Failed", (await payables.VoidAPHeader(stale)).status);
        // Deleting a pending invoice also removes its APPOLink rows.
        Assert.Equal("OK", (await payables.DeleteAPHeader(pending.IDAPHeader)).status);
        Assert.Empty(Reread().Set<APPOLink>());
        // A second delete, or a read of the deleted id, finds nothing: NotFound and null.
        Assert.Equal("NotFound", (await payables.DeleteAPHeader(pending.IDAPHeader)).status);
        Assert.Null(await payables.GetAPHeader<APHeaderVM>(pending.IDAPHeader));
    }
}

public class CashPaymentTests : PurchasingTestBase
{
    /// <summary>
    /// Payment logic shared by every test in this class, built on the base class's db and logic.
    /// </summary>
    private readonly CashPaymentLogic payments;

    public CashPaymentTests()
    {
        payments = new CashPaymentLogic(db, logic);
        // Seeds the checking record for the AP cash account, so the first check number handed out
        // is 1001.
        Save(new GLChecking { GLAccountID = defaults.APCashGLAccountID.Value, NextCheck = 1001 });
    }

    private List<IAPApprovalViewModel<int>> Approvals(params APHeader[] invoices)
        => invoices.Select(i => (IAPApprovalViewModel<int>)Save(new APApprovalVM { APHeaderID = i.IDAPHeader, ApprovedAmount = i.InvoiceAmount, Amount = i.InvoiceAmount, Pay = true, Type = "Payable", GLAccountID = defaults.APCashGLAccountID.Value })).ToList();

    /// <summary>
    /// Builds the posting grid: payable and prepay debits against one cash credit. It balances only
    /// when payable + prepay = cash.
    /// </summary>
    private List<IGLDetailViewModel<int>> Grid(decimal payable, decimal prepay, decimal cash) => new()
    {
        new GLDetailVM { GLAccountID = defaults.APGLAccountID.Value, Debit = payable },
        new GLDetailVM { GLAccountID = defaults.CustomerPrepaymentGLAccountID.Value, Debit = prepay },
        new GLDetailVM { GLAccountID = defaults.APCashGLAccountID.Value, Credit = cash }
    };

    private async Task<CashPaymentHeaderVM> NewCheck(decimal amount)
    {
        var vm = await payments.NewCashPaymentHeader<CashPaymentHeaderVM>();
        (vm.Amount, vm.CompanyID, vm.CompanyName) = (amount, supplier.IDCompany, supplier.CompanyName);
        return vm;
    }

    [Fact]
    public async Task Check_payment_pays_two_invoices_stores_the_prepay_posts_and_is_voided()
    {
        var first = Payable(600);
        var second = Payable(300);
        var vm = await NewCheck(1000);
        // The new check takes its reference from NextCheck 1001 and shows the cash account number
        // 1010.
        Assert.Equal(("Check", "1001", "1010", "Open"), (vm.CashPaymentHeaderTypeSys, vm.Reference, vm.GLAccountNumber, vm.CashPaymentHeaderStatusSys));
        var grid = Approvals(first, second);
        Assert.True(payments.ValidateModel(vm, grid).IsValid);
        Assert.True(payments.ValidateCashPaymentHeader(vm).IsValid);

        // Pays 900 of invoices out of a 1000 check; the other 100 goes to prepayment.
        var result = await payments.PostPayment(vm, grid, Grid(900, 100, 1000));

        Assert.Equal("OK", result.status);
        var id = result.data.Value;
        using (var read = Reread())
        {
            Assert.All(read.Set<APHeader>(), a => Assert.Equal("Complete", a.APHeaderStatusSys));
            // One "Accounts Payable" detail per invoice, plus a "Purchase Prepay" detail for the
            // leftover 1000 − 900 = 100.
            Assert.Equal(new[] { ("Accounts Payable", 600m), ("Accounts Payable", 300m), ("Purchase Prepay", 100m) }, read.Set<CashPaymentDetail>().OrderBy(d => d.IDCashPaymentDetail).AsEnumerable().Select(d => (d.CashPaymentDetailTypeSys, d.Amount)));
            // Posting uses check 1001, so NextCheck moves on to 1002.
            Assert.Equal(1002, read.Set<GLChecking>().Single().NextCheck);
            // Every approval is linked to the new payment header.
            Assert.All(read.Set<APApproval>(), a => Assert.Equal(id, a.CashPaymentHeaderID));
        }
        Assert.Equal(new[] { (2000, "Debit", 900m), (2300, "Debit", 100m), (1010, "Credit", 1000m) }, PostedLines("CashPaymentHeader", id));

        var stored = await payments.GetCashPaymentHeader<CashPaymentHeaderVM>(id);
        Assert.Equal(("S-1", "1 Mill Road", true), (stored.CompanyNumber, stored.PayToAddress1, stored.IsEdit));
        // Saving with null approvals keeps the stored reference.
        Assert.Equal("1001", (await payments.SaveCashPaymentHeader(stored, (List<APApprovalVM>)null)).Reference);
        // Voiding without a VoidDate throws a validation exception.
        await Assert.ThrowsAsync<Talrenia.Common.Validation.ModelValidationException>(() => payments.VoidCashPaymentHeader(stored));
        stored.VoidDate = DateTime.Today;
        Assert.True(await payments.VoidCashPaymentHeader(stored));
        using (var read = Reread())
        {
            Assert.Equal("Void", read.Set<CashPaymentHeader>().Single().CashPaymentHeaderStatusSys);
            // The void unlinks the payments, so each invoice is Accepted again with nothing
            // applied.
            Assert.All(read.Set<APHeader>(), a => Assert.Equal(("Accepted", 0m), (a.APHeaderStatusSys, a.AppliedAmount)));
        }
        // The void appends the opposite of the first three posted lines.
        Assert.Equal(new[] { (2000, "Credit", 900m), (2300, "Credit", 100m), (1010, "Debit", 1000m) }, PostedLines("CashPaymentHeader", id).Skip(3));
    }

    [Fact]
    public async Task Validation_reports_a_used_check_number_and_a_payment_below_the_selection()
    {
        var first = Payable(600);
        var vm = await NewCheck(1000);
        // The first payment uses check 1001, which marks that number as used.
        await payments.PostPayment(vm, Approvals(first), Grid(600, 400, 1000));

        var again = await NewCheck(500);
        again.Reference = "1001";
        // The second payment reuses 1001, and its 500 is less than the 700 approved, so both
        // fields report an error.
        var errors = payments.ValidateModel(again, Approvals(Payable(700))).Errors;
        Assert.Equal(new[] { "Amount", "Reference" }, errors.Keys.OrderBy(k => k));
        Assert.Equal("Check # cannot be the same as a check used on a previous payment", errors["Reference"].Single());
        Assert.Equal("Your sum of invoice payments must be less than or equal to the total payment amount.", errors["Amount"].Single());
        // An empty approval list is reported under the key "gridAPApproval".
        Assert.Contains("gridAPApproval", payments.ValidateModel(again, new List<IAPApprovalViewModel<int>>()).Errors.Keys);
        again.Amount = 0;
        // A zero amount fails header validation.
        Assert.Contains("Amount", payments.ValidateCashPaymentHeader(again).Errors.Keys);

        // Without a default AP cash account, a new payment has no GL account number.
        defaults.APCashGLAccountID = null;
        db.SaveChanges();
        Assert.Null((await payments.NewCashPaymentHeader<CashPaymentHeaderVM>()).GLAccountNumber);
    }

    [Fact]
    public async Task A_payment_whose_GL_fails_is_undone_and_a_saved_payment_takes_the_next_check()
    {
        var invoice = Payable(600);
        var vm = await NewCheck(600);
        // Debits are 600 and credits 500, so posting fails.
        var result = await payments.PostPayment(vm, Approvals(invoice), Grid(600, 0, 500));
        Assert.Equal(("ERROR", "Failed to post because credits do not equal debits."), (result.status, result.message));
        using (var read = Reread())
        {
            Assert.Empty(read.Set<CashPaymentHeader>());
            Assert.Empty(read.Set<CashPaymentDetail>());
            // The failed post leaves no payment header or detail behind, keeps the approval
            // unlinked with its 600, leaves the invoice unpaid and does not consume check 1001.
            Assert.Equal(((int?)null, 600m), read.Set<APApproval>().AsEnumerable().Select(a => (a.CashPaymentHeaderID, a.ApprovedAmount)).Single());
            Assert.Equal(("Accepted", 0m), read.Set<APHeader>().AsEnumerable().Select(a => (a.APHeaderStatusSys, a.AppliedAmount)).Single());
            Assert.Equal(1001, read.Set<GLChecking>().Single().NextCheck);
        }

        var open = Save(new CashPaymentHeader { CompanyID = supplier.IDCompany, GLAccountID = defaults.APCashGLAccountID.Value, CashPaymentHeaderTypeSys = "Check", CashPaymentHeaderStatusSys = "Open", Amount = 50 });
        var edit = await payments.GetCashPaymentHeader<CashPaymentHeaderVM>(open.IDCashPaymentHeader);
        // An open payment saved without a reference takes the next check number, 1001, which the
        // failed post did not use.
        var saved = await payments.SaveCashPaymentHeader(edit, new List<APApprovalVM> { new() { APHeaderID = invoice.IDAPHeader, ApprovedAmount = 50, InvoiceNumber = "INV-600" } });
        Assert.Equal("1001", saved.Reference);
        Assert.Equal(50m, Reread().Set<APApproval>().Single(a => a.CashPaymentHeaderID == open.IDCashPaymentHeader).ApprovedAmount);
    }
}
