/*
 * Tests posting an invoice to the general ledger. A helper stores an item, a pending invoice
 * header and two sale lines with figures that can be traced by hand. The tests post the invoice
 * through the shared logic and check each posted account, side and amount, and the message given
 * for an id that has no invoice.
 */
namespace Talrenia.Accounting.Tests;

public class ARPostingTests : TestDatabase
{
    /// <summary>
    /// Sales are 2 × 30 + 1 × 40 = 100 and cost is 2 × 12 + 1 × 16 = 40. The header's 110 total is
    /// those sales plus the 10 tax. Each line references the header by the id that Save hands back.
    /// </summary>
    private ARHeader Invoice(string type = "Invoice")
    {
        var item = Save(new ItemMaster { ItemNumber = "W-1", ItemDescription = "Widget", LotSerialTypeSys = "None", Stocking = true });
        var header = Save(new ARHeader { ARHeaderTypeSys = type, ARHeaderStatusSys = "Pending", InvoiceDate = new DateTime(2026, 3, 1), TotalAmount = 110m, TaxTotal = 10m });
        Save(new ARDetail { ARHeaderID = header.IDARHeader, ItemMasterID = item.IDItemMaster, ARDetailTypeSys = "Sale", Quantity = 2, DiscountedPrice = 30m, UnitCost = 12m, LineNumber = 1 });
        Save(new ARDetail { ARHeaderID = header.IDARHeader, ItemMasterID = item.IDItemMaster, ARDetailTypeSys = "Sale", Quantity = 1, DiscountedPrice = 40m, UnitCost = 16m, LineNumber = 2 });
        return header;
    }

    [Fact]
    public void ARHeaderGLPost_posts_a_balanced_entry_with_the_receivable_at_the_invoice_total()
    {
        Defaults();
        var invoice = Invoice();

        Assert.Equal("Posted", logic.ARHeaderGLPost(invoice.IDARHeader));

        var lines = PostedLines("ARHeader", invoice.IDARHeader);
        // Debits of 110 + 40 = 150 must equal credits of 100 + 10 + 40 = 150.
        Assert.Equal(Side(lines, "Debit"), Side(lines, "Credit"));
        Assert.Contains((1200, "Debit", 110m), lines);
        Assert.Contains((4000, "Credit", 100m), lines);
        Assert.Contains((2200, "Credit", 10m), lines);
        Assert.Contains((1300, "Credit", 40m), lines);
        Assert.Contains((5000, "Debit", 40m), lines);
    }

    [Fact]
    public void ARHeaderGLPost_of_an_unknown_invoice_says_so()
    {
        Defaults();
        // Id 9999 matches no header, because this test saves none.
        Assert.Equal("Invoice was not found.", logic.ARHeaderGLPost(9999));
    }
}
