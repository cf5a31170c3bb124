/*
 * Exercises sales order shipping and invoicing, invoice totals and discounts, payment term due
 * dates, customer figures, the sales invoice lifecycle and cash receipts against a test database.
 * Thin subclasses close the generic receivable and cash receipt logic bases over int keys and pass
 * a Logger. SalesTestBase seeds defaults, a net-30 term with a 2% discount for 10 days and one
 * customer, and its helpers save orders, order lines and invoices for that customer. Each test
 * drives the logic, then reads back stored rows and posted GL lines to check quantities, statuses,
 * totals and balanced postings.
 */
using Talrenia.Accounting.Helpers.Sales;
using Talrenia.Accounting.ViewModels.ARHeader;

namespace Talrenia.Accounting.Tests;

using Company = Talrenia.Accounting.Data.Entities.Company;

/// <summary>
/// Concrete receivable logic with int keys; takes the test's db, logic and a Logger.
/// </summary>
public class ARHeaderLogic : BaseARHeaderLogic<int>
{
    public ARHeaderLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic, Logger logger) : base(db, logic, logger) { }
}

public class CashReceiptLogic : BaseCashReceiptHeaderLogic<int>
{
    public CashReceiptLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic, Logger logger) : base(db, logic, logger) { }
}

/// <summary>
/// Gives every derived test fresh defaults, one payment term and one customer.
/// </summary>
public abstract class SalesTestBase : TestDatabase
{
    protected readonly ApplicationDefault defaults;
    protected readonly Company customer;
    protected readonly PaymentTerm net30;

    protected SalesTestBase()
    {
        defaults = Defaults();
        net30 = Save(new PaymentTerm { Description = "Net 30", TermTypeSys = "Days", DueDays = 30, DiscountDays = 10, DiscountRate = 2 });
        customer = Save(new Company { CompanyNumber = "C-1", CompanyName = "Customer One", PaymentTermID = net30.IDPaymentTerm });
    }

    protected SOHeader Order(string type = "Sales Order", string status = "Accepted", decimal total = 0)
        => Save(new SOHeader { SOHeaderTypeSys = type, SOHeaderStatusSys = status, BillToCompanyID = customer.IDCompany, PaymentTermID = net30.IDPaymentTerm, TaxRate = 10m, TotalAmount = total, OrderDate = DateTime.Today });

    protected SODetail Line(SOHeader order, ItemMaster item, decimal quantity, string type = "Sale")
        => Save(new SODetail { SOHeaderID = order.IDSOHeader, ItemMasterID = item.IDItemMaster, SODetailTypeSys = type, Quantity = quantity, RegularPrice = 10m, DiscountedPrice = 9m, LineNumber = 1 });

    protected ARHeader Invoice(decimal total, string type = "Invoice", string status = "Accepted", decimal applied = 0)
        => Save(new ARHeader { ARHeaderTypeSys = type, ARHeaderStatusSys = status, BillToCompanyID = customer.IDCompany, PaymentTermID = net30.IDPaymentTerm, InvoiceDate = DateTime.Today, TotalAmount = total, AppliedAmount = applied });
}

public class SalesOrderTests : SalesTestBase
{
    [Fact]
    public void Shipping_and_invoicing_part_of_a_sales_order()
    {
        var widget = Save(new ItemMaster { ItemNumber = "W-1", LotSerialTypeSys = "None", Stocking = true, AverageCost = 2.50m });
        var service = Save(new ItemMaster { ItemNumber = "SVC", LotSerialTypeSys = "None", Stocking = false, AverageCost = 5m });
        var location = Save(new ItemLocation { ItemMasterID = widget.IDItemMaster, LocationCode = "MAIN", Quantity = 10 });
        var order = Order();
        var sale = Line(order, widget, 10);
        var note = Line(order, service, 1, "Note");
        // One shared TemporaryGUID ties the shipped transactions together, so invoicing can pick
        // them up and clear it later.
        var batch = Guid.NewGuid();
        var shipment = new List<IItemTransaction<int>>
        {
            new ItemTransaction { ItemMasterID = widget.IDItemMaster, ItemLocationID = location.IDItemLocation, Quantity = 4, RecordID = sale.IDSODetail, TransactionDate = DateTime.Today, TemporaryGUID = batch },
            new ItemTransaction { ItemMasterID = service.IDItemMaster, Quantity = 1, RecordID = note.IDSODetail, TransactionDate = DateTime.Today, TemporaryGUID = batch }
        };

        Assert.Equal("Posted", logic.ShipSalesOrder(order.IDSOHeader, shipment));

        // Shipping 4 from a location holding 10 leaves 6.
        Assert.Equal(6m, Reread().Set<ItemLocation>().Single().Quantity);
        var shipped = Reread().Set<ItemTransaction>().Single(t => t.RecordID == sale.IDSODetail);
        // The shipment is recorded as an "SO" transaction with a negative quantity, linked to its
        // order line.
        Assert.Equal(("SO", -4m, "SODetail", (int?)order.IDSOHeader), (shipped.ItemTransactionTypeSys, shipped.Quantity, shipped.TableName, shipped.ParentID));
        // Shipping moves cost 4 × 2.50 = 10.00 out of account 1300 and into 1310.
        Assert.Equal(new[] { (1300, "Credit", 10.00m), (1310, "Debit", 10.00m) }, PostedLines("SOHeader", order.IDSOHeader));
        // Quantity on sales orders stays 10 after shipping; only invoicing lowers it.
        Assert.Equal(10m, logic.GetItemOnSalesOrders(widget.IDItemMaster));

        var invoiceId = logic.InvoiceSalesOrder(order.IDSOHeader, shipment);

        using (var read = Reread())
        {
            var invoice = read.Set<ARHeader>().Single();
            Assert.Equal((invoiceId, "Invoice", "Accepted", (int?)order.IDSOHeader), (invoice.IDARHeader, invoice.ARHeaderTypeSys, invoice.ARHeaderStatusSys, invoice.SOHeaderID));
            // Invoicing charges 4 × 9 = 36 plus 10% tax 3.60, which gives 39.60. The note line
            // adds no amount.
            Assert.Equal((39.60m, 3.60m), (invoice.TotalAmount, invoice.TaxTotal));
            Assert.Equal(DateTime.Today.AddDays(30), invoice.DueDate.Value.Date);
            // The invoice gets one detail per shipped line, numbered 1 and 2.
            Assert.Equal(new[] { (1, 4m), (2, 1m) }, read.Set<ARDetail>().OrderBy(d => d.LineNumber).AsEnumerable().Select(d => (d.LineNumber, d.Quantity)));
            // Invoicing links each transaction to the invoice and clears the shared GUID.
            Assert.All(read.Set<ItemTransaction>(), t => Assert.Equal(((int?)invoiceId, (Guid?)null), (t.ARHeaderID, t.TemporaryGUID)));
            Assert.Equal("Partial", read.Set<SOHeader>().Single().SOHeaderStatusSys);
        }
        var lines = PostedLines("ARHeader", invoiceId);
        Assert.Equal(Side(lines, "Debit"), Side(lines, "Credit"));
        // Credits are 40 sales (4 × 10), 3.60 tax and 10 cost; debits are 39.60 receivable, 4
        // discount (4 × 1) and 10 cost. Both sides total 53.60.
        Assert.Equal(new[] { (4000, "Credit", 40.00m), (2200, "Credit", 3.60m), (1310, "Credit", 10.00m), (1200, "Debit", 39.60m), (5100, "Debit", 4.00m), (5000, "Debit", 10.00m) }, lines);
        // On-order quantity drops to 10 − 4 = 6.
        Assert.Equal(6m, logic.GetItemOnSalesOrders(widget.IDItemMaster));
        // An unknown order id yields the default id, 0.
        Assert.Equal(default, logic.InvoiceSalesOrder(9999, shipment));
    }

    [Fact]
    public void A_shipped_return_debits_inventory_and_bad_shipments_are_refused()
    {
        var widget = Save(new ItemMaster { ItemNumber = "W-1", LotSerialTypeSys = "None", Stocking = true, AverageCost = 2m });
        var serial = Save(new ItemMaster { ItemNumber = "S-1", LotSerialTypeSys = "SerialShip", Stocking = true });
        var location = Save(new ItemLocation { ItemMasterID = widget.IDItemMaster, LocationCode = "MAIN", Quantity = 1 });
        var serialLocation = Save(new ItemLocation { ItemMasterID = serial.IDItemMaster, LocationCode = "MAIN", Quantity = 3 });
        var order = Order("Sales Return");
        var ret = Line(order, widget, 3, "Return");

        // A return line brings stock back in: 1 + 3 = 4 on hand.
        Assert.Equal("Posted", logic.ShipSalesOrder(order.IDSOHeader, new() { new ItemTransaction { ItemMasterID = widget.IDItemMaster, ItemLocationID = location.IDItemLocation, Quantity = 3, RecordID = ret.IDSODetail } }));
        Assert.Equal(4m, Reread().Set<ItemLocation>().Single(l => l.IDItemLocation == location.IDItemLocation).Quantity);
        // The return reverses the cost flow: 3 × 2 = 6 is debited to 1300 and credited to 1310.
        Assert.Equal(new[] { (1300, "Debit", 6m), (1310, "Credit", 6m) }, PostedLines("SOHeader", order.IDSOHeader));

        var sale = Order();
        var serialLine = Line(sale, serial, 2);
        // A serial-shipped item must ship one unit per transaction, so quantity 2 is refused.
        Assert.Equal("Invalid Quantity, Shipment failed on serialized Item: S-1", logic.ShipSalesOrder(sale.IDSOHeader, new() { new ItemTransaction { ItemMasterID = serial.IDItemMaster, ItemLocationID = serialLocation.IDItemLocation, Quantity = 2, RecordID = serialLine.IDSODetail } }));
        // Quantity 1 without a serial number fails the lot/serial lookup.
        Assert.Equal("Lot/Serial Number Not Found, Shipment failed on Item: S-1", logic.ShipSalesOrder(sale.IDSOHeader, new() { new ItemTransaction { ItemMasterID = serial.IDItemMaster, ItemLocationID = serialLocation.IDItemLocation, Quantity = 1, RecordID = serialLine.IDSODetail } }));
        Assert.Equal("Failure: Sales Order Detail not found.", logic.ShipSalesOrder(sale.IDSOHeader, new() { new ItemTransaction { ItemMasterID = serial.IDItemMaster, Quantity = 1, RecordID = 9999 } }));
        Assert.Equal("Failure: Sales order was not found.", logic.ShipSalesOrder(9999, new()));
        // None of the refused shipments changed the serial item's stock.
        Assert.Equal(3m, Reread().Set<ItemLocation>().Single(l => l.IDItemLocation == serialLocation.IDItemLocation).Quantity);
    }
}

public class CustomerFigureTests : SalesTestBase
{
    [Fact]
    public void Invoice_totals_discounts_and_due_dates()
    {
        var item = Save(new ItemMaster { ItemNumber = "W-1", LotSerialTypeSys = "None" });
        var freight = Save(new ItemMaster { ItemNumber = "FRT", LotSerialTypeSys = "None", FreightItem = true });
        var invoice = Invoice(0, status: "Pending");
        Save(new ARDetail { ARHeaderID = invoice.IDARHeader, ItemMasterID = item.IDItemMaster, ARDetailTypeSys = "Sale", Quantity = 10, DiscountedPrice = 25m });
        Save(new ARDetail { ARHeaderID = invoice.IDARHeader, ItemMasterID = item.IDItemMaster, ARDetailTypeSys = "Sale", Quantity = 1, DiscountedPrice = 50m, TaxExempt = true });
        Save(new ARDetail { ARHeaderID = invoice.IDARHeader, ItemMasterID = item.IDItemMaster, ARDetailTypeSys = "Return", Quantity = 2, DiscountedPrice = 25m });
        Save(new ARDetail { ARHeaderID = invoice.IDARHeader, ItemMasterID = freight.IDItemMaster, ARDetailTypeSys = "Freight", Quantity = 1, DiscountedPrice = 15m });

        Assert.Equal("OK", logic.CalculateSalesInvoiceTotals(invoice.IDARHeader, 8.25m));
        var stored = Reread().Set<ARHeader>().Single();
        // Taxable lines are 10 × 25 − 2 × 25 = 200, and 8.25% of that is 16.50. The total is 250 +
        // 50 − 50 + 15 + 16.50 = 281.50. The rate passed in is stored.
        Assert.Equal((281.50m, 16.50m, 15m, 8.25m), (stored.TotalAmount, stored.TaxTotal, stored.FreightTotal, stored.TaxRate));
        Assert.Equal("ERROR", logic.CalculateSalesInvoiceTotals(9999));

        var discount = logic.CalculateDiscountAmount(new ARHeader { TotalAmount = 1000, AppliedAmount = 0, PaymentTermID = net30.IDPaymentTerm, InvoiceDate = DateTime.Now.AddDays(-3) });
        // The invoice is 3 days old, within the 10-day discount window: 2% of 1000 = 20, leaving
        // 980 to apply.
        Assert.Equal((20m, 980m), (discount.DiscountAmount, discount.AmountToApply));
        var late = logic.CalculateDiscountAmount(new ARHeader { TotalAmount = 1000, AppliedAmount = 400, PaymentTermID = net30.IDPaymentTerm, InvoiceDate = DateTime.Now.AddDays(-11) });
        // At 11 days old there is no discount, and the amount to apply is 1000 − 400 = 600.
        Assert.Equal((0m, 600m), (late.DiscountAmount, late.AmountToApply));

        var prox = Save(new PaymentTerm { Description = "10th Prox", TermTypeSys = "Prox", ClosingDay = 10 });
        // A prox term is due on its closing day: before the 10th it falls this month, and on the
        // 10th it rolls to next month.
        Assert.Equal(new DateTime(2026, 3, 10), logic.GetPaymentTermDueDate(prox.IDPaymentTerm, new DateTime(2026, 3, 5)));
        Assert.Equal(new DateTime(2026, 4, 10), logic.GetPaymentTermDueDate(prox.IDPaymentTerm, new DateTime(2026, 3, 10)));
        var endOfMonth = Save(new PaymentTerm { Description = "31st Prox", TermTypeSys = "Prox", ClosingDay = 31 });
        // Closing day 31 is capped at the last day of April, the 30th.
        Assert.Equal(new DateTime(2026, 4, 30), logic.GetPaymentTermDueDate(endOfMonth.IDPaymentTerm, new DateTime(2026, 4, 10)));
        // A days term adds DueDays: 5 March + 30 days = 4 April.
        Assert.Equal(new DateTime(2026, 4, 4), logic.GetPaymentTermDueDate(net30.IDPaymentTerm, new DateTime(2026, 3, 5)));
        // An unknown term returns the input date unchanged.
        Assert.Equal(new DateTime(2026, 3, 5), logic.GetPaymentTermDueDate(9999, new DateTime(2026, 3, 5)));
    }

    [Fact]
    public async Task Customer_balance_open_orders_ytd_sales_and_credit_limit()
    {
        Invoice(500, applied: 100);
        Invoice(100, "Credit Memo");
        Invoice(999, status: "Pending");
        Save(new ARHeader { ARHeaderTypeSys = "Invoice", ARHeaderStatusSys = "Complete", BillToCompanyID = customer.IDCompany, InvoiceDate = new DateTime(DateTime.Today.Year - 1, 6, 1), TotalAmount = 300 });
        var order = Order(total: 1000);
        Save(new ARHeader { ARHeaderTypeSys = "Invoice", ARHeaderStatusSys = "Accepted", BillToCompanyID = customer.IDCompany, SOHeaderID = order.IDSOHeader, InvoiceDate = DateTime.Today, TotalAmount = 400 });
        Order("Sales Return", "Partial", 50);
        Order(status: "Complete", total: 700);

        // The accepted 1000 order less its 400 invoice, less the partial 50 return, gives 550. The
        // complete order is not counted.
        Assert.Equal(550m, logic.GetOpenSalesOrders(customer.IDCompany));
        // Open receivables (500 − 100) − 100 + 400 = 700, plus 550 open orders, gives 1250.
        // Pending and last-year invoices are left out.
        Assert.Equal(1250m, logic.GetCustomerBalance(customer.IDCompany));
        // Sales this year are 500 − 100 + 400 = 800. The pending and prior-year invoices are
        // excluded.
        Assert.Equal(800m, logic.GetYTDSales(customer.IDCompany));
        Assert.Equal(0m, logic.GetCustomerBalance(9999));

        Assert.False(await logic.HasGLCreditLimitExceededAsync(customer.IDCompany));
        customer.CreditLimit = 1250;
        db.SaveChanges();
        // A limit equal to the 1250 exposure is not exceeded; one below it, 1249, is.
        Assert.False(await logic.HasGLCreditLimitExceededAsync(customer.IDCompany));
        customer.CreditLimit = 1249;
        db.SaveChanges();
        Assert.True(await logic.HasGLCreditLimitExceededAsync(customer.IDCompany));

        var partial = Order(status: "Partial", total: 500);
        Save(new ARHeader { ARHeaderTypeSys = "Invoice", ARHeaderStatusSys = "Complete", BillToCompanyID = customer.IDCompany, SOHeaderID = partial.IDSOHeader, InvoiceDate = DateTime.Today, TotalAmount = 200, AppliedAmount = 200 });
        // The partial 500 order with a fully paid 200 invoice adds 500 − 200 = 300: 1250 + 300 =
        // 1550.
        Assert.Equal(1550m, logic.GetCustomerBalance(customer.IDCompany));
    }
}

public class SalesInvoiceTests : SalesTestBase
{
    private readonly ARHeaderLogic invoices;

    /// <summary>
    /// One invoice logic for each test instance, built on the base class's db and logic.
    /// </summary>
    public SalesInvoiceTests() => invoices = new ARHeaderLogic(db, logic, new Logger());

    [Fact]
    public async Task Sales_invoice_is_added_with_lines_saved_accepted_and_voided()
    {
        var item = Save(new ItemMaster { ItemNumber = "W-1", LotSerialTypeSys = "None" });
        var vm = invoices.NewARHeader<ARHeaderVM>();
        Assert.Equal(("Pending", "Invoice", DateTime.Today), (vm.ARHeaderStatusSys, vm.ARHeaderTypeSys, vm.InvoiceDate.Value));
        (vm.BillToCompanyID, vm.PaymentTermID, vm.TaxRate, vm.DueDate) = (customer.IDCompany, net30.IDPaymentTerm, 10m, DateTime.Today.AddDays(30));
        var id = await invoices.AddSalesInvoice(vm);

        var line = invoices.NewARDetail<ARDetailVM>(id);
        Assert.Equal(("Sale", 1, DateTime.Today.AddDays(30)), (line.ARDetailTypeSys, line.LineNumber, line.NeedBy.Value));
        (line.ItemMasterID, line.Quantity, line.RegularPrice, line.DiscountedPrice, line.UnitCost) = (item.IDItemMaster, 3, 20m, 20m, 8m);
        var lineId = await invoices.SaveSalesInvoiceDetail(line);
        // The next new detail takes line number 2.
        Assert.Equal(2, invoices.NewARDetail<ARDetailVM>(id).LineNumber);
        var readLine = await invoices.GetARDetail<ARDetailVM>(lineId);
        Assert.Equal(("W-1", true), (readLine.Item, readLine.CanEdit));

        var header = await invoices.GetARHeader<ARHeaderVM>(id);
        Assert.Equal(("C-1", "Customer One", "Pending"), (header.BillTo, header.BillToName, header.ARHeaderStatus));
        header.CustomerPONumber = "PO-77";
        // Saving a pending invoice recalculates the total: 3 × 20 = 60 plus 10% = 66.
        Assert.Equal("Saved", await invoices.SaveSalesInvoice(header));
        Assert.Equal(("PO-77", 66m), (Reread().Set<ARHeader>().Single().CustomerPONumber, Reread().Set<ARHeader>().Single().TotalAmount));

        header = await invoices.GetARHeader<ARHeaderVM>(id);
        // Saving with "Accepted" posts the invoice and stamps the accepted date.
        Assert.Equal("Posted", await invoices.SaveSalesInvoice(header, "Accepted"));
        var stored = Reread().Set<ARHeader>().Single();
        Assert.Equal(("Accepted", DateTime.Today), (stored.ARHeaderStatusSys, stored.AcceptedDate.Value));
        Assert.Contains((1200, "Debit", 66m), PostedLines("ARHeader", id));
        // Details become read-only once the invoice is accepted.
        Assert.False((await invoices.GetARDetail<ARDetailVM>(lineId)).CanEdit);
        Assert.Equal(60m, (await invoices.GetARHeader<ARHeaderVM>(id)).SubtotalAmount);

        // Passing false voids the invoice without reversing a shipment, and the receivable on 1200
        // nets to zero.
        Assert.Equal("OK", invoices.VoidARHeader(id, false));
        Assert.Equal("Void", Reread().Set<ARHeader>().Single().ARHeaderStatusSys);
        var lines = PostedLines("ARHeader", id);
        Assert.Equal(0m, Side(lines.Where(l => l.Account == 1200), "Debit") - Side(lines.Where(l => l.Account == 1200), "Credit"));
        Assert.Equal("ERROR", invoices.VoidARHeader(9999, false));
        // An unknown invoice id returns an empty string.
        Assert.Equal("", await invoices.SaveSalesInvoice(new ARHeaderVM { IDARHeader = 9999 }));
    }

    [Fact]
    public void Voiding_an_invoice_of_a_shipment_can_reverse_the_shipment()
    {
        var widget = Save(new ItemMaster { ItemNumber = "W-1", LotSerialTypeSys = "None", Stocking = true, AverageCost = 2.50m });
        var location = Save(new ItemLocation { ItemMasterID = widget.IDItemMaster, LocationCode = "MAIN", Quantity = 10 });
        var order = Order();
        var sale = Line(order, widget, 4);
        var shipment = new List<IItemTransaction<int>> { new ItemTransaction { ItemMasterID = widget.IDItemMaster, ItemLocationID = location.IDItemLocation, Quantity = 4, RecordID = sale.IDSODetail, TemporaryGUID = Guid.NewGuid() } };
        logic.ShipSalesOrder(order.IDSOHeader, shipment);
        var invoiceId = logic.InvoiceSalesOrder(order.IDSOHeader, shipment);
        // Shipping and invoicing all 4 units completes the order.
        Assert.Equal("Complete", Reread().Set<SOHeader>().Single().SOHeaderStatusSys);

        // Passing true also reverses the shipment: an "SR" transaction of +4 restores the stock to
        // 10, and the order returns to Partial.
        Assert.Equal("OK", invoices.VoidARHeader(invoiceId, true));

        using var read = Reread();
        Assert.Equal(10m, read.Set<ItemLocation>().Single().Quantity);
        Assert.Equal(new[] { ("SO", -4m), ("SR", 4m) }, read.Set<ItemTransaction>().OrderBy(t => t.IDItemTransaction).AsEnumerable().Select(t => (t.ItemTransactionTypeSys, t.Quantity)));
        Assert.Equal(("Void", "Partial"), (read.Set<ARHeader>().Single().ARHeaderStatusSys, read.Set<SOHeader>().Single().SOHeaderStatusSys));
    }
}

public class CashReceiptTests : SalesTestBase
{
    [Fact]
    public async Task Cash_receipt_applies_to_two_invoices_books_the_rest_on_account_and_is_voided()
    {
        var receipts = new CashReceiptLogic(db, logic, new Logger());
        var first = Invoice(100);
        var second = Invoice(50);

        var vm = receipts.NewCashReceiptHeader<CashReceiptHeaderVM>();
        // A new receipt defaults to the AR cash account, 1000, dated today.
        Assert.Equal((defaults.ARCashGLAccountID.Value, (int?)1000, DateTime.Today), (vm.GLAccountID, vm.GLAccountNumber, vm.ReceiptDate.Value));
        (vm.Amount, vm.BillToCompanyID, vm.CashReceiptHeaderStatusSys, vm.CashReceiptHeaderTypeSys, vm.DepositBatch) = (200, customer.IDCompany, "Pending", "Check", "B1");
        var grid = new List<IARHeaderViewModel<int>>
        {
            new ARHeaderVM { IDARHeader = first.IDARHeader, ARHeaderTypeSys = "Invoice", AppliedAmount = 98, DiscountAmount = 2 },
            new ARHeaderVM { IDARHeader = second.IDARHeader, ARHeaderTypeSys = "Invoice", AppliedAmount = 50 },
            new ARHeaderVM { IDARHeader = second.IDARHeader, ARHeaderTypeSys = "Invoice", AppliedAmount = 0 }
        };
        var (id, result) = await receipts.AddCashReceiptHeader(vm, grid);

        Assert.Equal("Posted", result);
        using (var read = Reread())
        {
            // The 200 covers 98 + 50 on the invoices; the remaining 200 − 148 = 52 is booked "On
            // Account".
            Assert.Equal(new[] { ("Sales Invoice", 98m, 2m), ("Sales Invoice", 50m, 0m), ("On Account", 52m, 0m) }, read.Set<CashReceiptDetail>().OrderBy(d => d.IDCashReceiptDetail).AsEnumerable().Select(d => (d.CashReceiptDetailTypeSys, d.Amount, d.Discount)));
            Assert.All(read.Set<ARHeader>(), a => Assert.Equal("Complete", a.ARHeaderStatusSys));
            Assert.Equal((98m, 2m), (read.Set<ARHeader>().Single(a => a.IDARHeader == first.IDARHeader).AppliedAmount, read.Set<ARHeader>().Single(a => a.IDARHeader == first.IDARHeader).DiscountAmount));
            Assert.Equal("Accepted", read.Set<CashReceiptHeader>().Single().CashReceiptHeaderStatusSys);
        }
        // Cash 200 plus discount 2 are debited; the receivable 98 + 2 + 50 = 150 and the
        // on-account 52 are credited, so both sides total 202.
        Assert.Equal(new[] { (1000, "Debit", 200m), (1200, "Credit", 150m), (5100, "Debit", 2m), (2300, "Credit", 52m) }, PostedLines("CashReceiptHeader", id));

        var stored = await receipts.GetCashReceiptHeader<CashReceiptHeaderVM>(id);
        Assert.Equal(("C-1", "Customer One", "Open"), (stored.BillTo, stored.BillToName, stored.BankStatus));
        stored.Reference = "CHK-5";
        Assert.True(await receipts.SaveCashReceiptHeader(stored));
        Assert.Equal("CHK-5", Reread().Set<CashReceiptHeader>().Single().Reference);
        // Saving an unknown receipt id returns false.
        Assert.False(await receipts.SaveCashReceiptHeader(new CashReceiptHeaderVM { IDCashReceiptHeader = 9999 }));

        Assert.Equal("Posted", await receipts.VoidCashReceiptHeader(id));
        // The void also marks the receipt as reconciled.
        Assert.Equal(("Void", true), (Reread().Set<CashReceiptHeader>().Single().CashReceiptHeaderStatusSys, Reread().Set<CashReceiptHeader>().Single().Reconciled));
        // The void appends the opposite of the four posted lines.
        Assert.Equal(new[] { (1000, "Credit", 200m), (1200, "Debit", 150m), (5100, "Credit", 2m), (2300, "Debit", 52m) }, PostedLines("CashReceiptHeader", id).Skip(4));
        Assert.Equal("ERROR", await receipts.VoidCashReceiptHeader(9999));
        Assert.Equal("Cash receipt was not found.", logic.CashReceiptHeaderGLPost(9999));
    }
}
