/*
 * Exercises the inventory logic against the test database. It covers stock receipts, issues,
 * counts and cost changes through the shared accounting logic, then the item-master, location,
 * bill-of-materials, work-order, mass-adjustment and spreadsheet-import logic. Each test seeds
 * rows with Item, Location and Save, calls one piece of logic, and then checks the stored rows
 * through Reread rather than the objects it passed in. Tests that compare posted ledger lines for
 * accounts 1300 and 5200 call Defaults first.
 */
using Talrenia.Accounting.Helpers.Inventory;
using Talrenia.Accounting.ViewModels.ItemMaster;
using Talrenia.Common.Validation;

namespace Talrenia.Accounting.Tests;

/// <summary>
/// Closes the generic item-master logic over int keys and adds no behaviour, so every call in
/// ItemMasterTests runs the base class code.
/// </summary>
public class ItemMasterLogic : BaseItemMasterLogic<int>
{
    public ItemMasterLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic) : base(db, logic) { }
}

/// <summary>
/// Same closing over int keys for the work-order logic used by WorkOrderTests and by the printing
/// tests.
/// </summary>
public class WorkOrderLogic : BaseWorkOrderHeaderLogic<int>
{
    public WorkOrderLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic) : base(db, logic) { }
}

public class MassAdjustmentLogic : BaseInventoryMassAdjustmentLogic<int>
{
    public MassAdjustmentLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic) : base(db, logic) { }
}

/// <summary>
/// Unlike the other three, the import logic is built from the context alone, with no accounting
/// logic.
/// </summary>
public class InventoryImportLogic : BaseInventoryImportLogic<int>
{
    public InventoryImportLogic(Data.IAccountingDbContext<int> db) : base(db) { }
}

/// <summary>
/// Seeding helpers shared by the inventory test classes; each one saves through the base class Save
/// and returns the stored entity, so its ID can be used in later rows.
/// </summary>
public abstract class InventoryTestBase : TestDatabase
{
    /// <summary>
    /// Every seeded item is stocking and named after its number. lotSerial is passed through as the
    /// tracking type, so "LotReceipt" and "SerialReceipt" make tracked items for the issue and
    /// receipt rules below.
    /// </summary>
    protected ItemMaster Item(string number, string lotSerial = "None", decimal averageCost = 0)
        => Save(new ItemMaster { ItemNumber = number, ItemDescription = number + " item", LotSerialTypeSys = lotSerial, Stocking = true, AverageCost = averageCost });

    /// <summary>
    /// Each location is active and placed in store S1, bin B1, so two Location calls on one item
    /// differ only by code.
    /// </summary>
    protected ItemLocation Location(ItemMaster item, string code, decimal quantity = 0)
        => Save(new ItemLocation { ItemMasterID = item.IDItemMaster, LocationCode = code, Store = "S1", Bin = "B1", Quantity = quantity, Active = true });

    /// <summary>
    /// Reads back the one row matching the predicate, evaluated in memory. Single throws when none
    /// or more than one row matches, so a predicate of true also asserts that the table holds
    /// exactly one row.
    /// </summary>
    protected T Stored<T>(Func<T, bool> match) where T : class
    {
        using var read = Reread();
        return read.Set<T>().AsEnumerable().Single(match);
    }
}

public class StockMovementTests : InventoryTestBase
{
    [Fact]
    public void Receipts_at_two_costs_give_the_weighted_average_and_post_each_receipt()
    {
        Defaults();
        var item = Item("W-1");
        var location = Location(item, "MAIN");

        // The first receipt lands on zero stock, so average cost becomes 2.00. The second averages
        // 10 at 2.00 with 10 at 4.00 to (20 + 40) / 20 = 3.00, and last cost takes the latest
        // 4.00.
        Assert.True(logic.ReceiveInventory(10, 2.00m, item.IDItemMaster, location.IDItemLocation));
        Assert.True(logic.ReceiveInventory(10, 4.00m, item.IDItemMaster, location.IDItemLocation));

        Assert.Equal(20m, logic.GetItemOnHand(item.IDItemMaster));
        var stored = Stored<ItemMaster>(i => i.IDItemMaster == item.IDItemMaster);
        Assert.Equal((3.00m, 4.00m), (stored.AverageCost, stored.LastCost));
        using var read = Reread();
        var transactions = read.Set<ItemTransaction>().OrderBy(t => t.IDItemTransaction).ToList();
        Assert.Equal(new[] { ("IR", 10m, 2.00m), ("IR", 10m, 4.00m) }, transactions.Select(t => (t.ItemTransactionTypeSys, t.Quantity, t.TransactionCost)));
        // Each receipt posts its own pair of lines at quantity times cost: 10 × 2.00 = 20.00 and
        // 10 × 4.00 = 40.00, debiting 1300 and crediting 5200.
        Assert.Equal(new[] { (1300, "Debit", 20.00m), (5200, "Credit", 20.00m) }, PostedLines("ItemTransaction", transactions[0].IDItemTransaction));
        Assert.Equal(new[] { (1300, "Debit", 40.00m), (5200, "Credit", 40.00m) }, PostedLines("ItemTransaction", transactions[1].IDItemTransaction));
        // The balance of account 1300 is the sum of both debits, 20.00 + 40.00 = 60.00.
        Assert.Equal(60.00m, logic.GetCurrentBalance(read.Set<GLAccount>().Single(a => a.AccountNumber == 1300).IDGLAccount));
    }

    [Fact]
    public void Issue_takes_stock_out_at_average_cost_and_posts_inventory_against_adjustments()
    {
        Defaults();
        var item = Item("W-1", averageCost: 2.50m);
        var location = Location(item, "MAIN", 10);

        // Issuing 4 of 10 at the item's 2.50 average cost leaves 6 and posts 4 × 2.50 = 10.00,
        // with the sides the reverse of a receipt's lines.
        Assert.True(logic.IssueInventory(4, item.IDItemMaster, location.IDItemLocation));

        Assert.Equal(6m, Stored<ItemLocation>(l => true).Quantity);
        var transaction = Stored<ItemTransaction>(t => true);
        Assert.Equal(("II", 4m, 2.50m), (transaction.ItemTransactionTypeSys, transaction.Quantity, transaction.TransactionCost));
        Assert.Equal(new[] { (1300, "Credit", 10.00m), (5200, "Debit", 10.00m) }, PostedLines("ItemTransaction", transaction.IDItemTransaction));
        // An unknown location ID makes the issue return false instead of throwing.
        Assert.False(logic.IssueInventory(1, item.IDItemMaster, 9999));
    }

    [Fact]
    public void Serial_issues_other_than_one_and_lot_issues_without_a_lot_are_refused_unchanged()
    {
        var serial = Item("S-1", "SerialReceipt");
        var serialLocation = Location(serial, "MAIN", 2);
        var serialRow = Save(new ItemLotSerial { ItemLocationID = serialLocation.IDItemLocation, SerialNumber = "SN1", LotNumber = "None", Quantity = 1 });
        var lot = Item("L-1", "LotReceipt");
        var lotLocation = Location(lot, "MAIN", 5);

        // A serial item is refused when issued in a quantity other than one, and a lot item issued
        // without a lot row is refused; both calls return false.
        Assert.False(logic.IssueInventory(2, serial.IDItemMaster, serialLocation.IDItemLocation, null, serialRow.IDItemLotSerial));
        Assert.False(logic.IssueInventory(1, lot.IDItemMaster, lotLocation.IDItemLocation));

        // Neither refusal changes a location, a lot row or the transaction table.
        using var read = Reread();
        Assert.Equal(new[] { 2m, 5m }, read.Set<ItemLocation>().OrderBy(l => l.IDItemLocation).Select(l => l.Quantity));
        Assert.Equal(1m, read.Set<ItemLotSerial>().Single().Quantity);
        Assert.Empty(read.Set<ItemTransaction>());

        // The same serial row issued with quantity 1 succeeds and brings the row to zero.
        Assert.True(logic.IssueInventory(1, serial.IDItemMaster, serialLocation.IDItemLocation, null, serialRow.IDItemLotSerial));
        Assert.Equal(0m, Stored<ItemLotSerial>(s => true).Quantity);
    }

    [Fact]
    public void Receipt_by_location_code_creates_the_location_and_lot_or_serial_rows()
    {
        var lot = Item("L-1", "LotReceipt", 1.50m);
        var serial = Item("S-1", "SerialReceipt");

        // This overload finds or creates the location by code, store and bin and takes no cost
        // argument; the transactions checked below carry the item's 1.50 average cost.
        Assert.True(logic.ReceiveInventory(5, lot.IDItemMaster, "MAIN", "S1", "B1", null, "LOT-A"));
        // The second receipt with the same code, store, bin and lot adds to the existing location
        // and lot row (5 + 3 = 8) instead of creating new ones.
        Assert.True(logic.ReceiveInventory(3, lot.IDItemMaster, "MAIN", "S1", "B1", null, "LOT-A"));
        // The serial number goes in the last argument, so the lot argument before it is null.
        Assert.True(logic.ReceiveInventory(1, serial.IDItemMaster, "BACK", "S2", "B9", null, null, "SN-9"));

        using var read = Reread();
        var lotLocation = read.Set<ItemLocation>().Single(l => l.ItemMasterID == lot.IDItemMaster);
        Assert.Equal(("MAIN", 8m, true), (lotLocation.LocationCode, lotLocation.Quantity, lotLocation.Active));
        var lotRow = read.Set<ItemLotSerial>().Single(l => l.LotNumber == "LOT-A");
        Assert.Equal((lotLocation.IDItemLocation, 8m), (lotRow.ItemLocationID, lotRow.Quantity));
        var serialRow = read.Set<ItemLotSerial>().Single(l => l.SerialNumber == "SN-9");
        Assert.Equal(read.Set<ItemLocation>().Single(l => l.ItemMasterID == serial.IDItemMaster).IDItemLocation, serialRow.ItemLocationID);
        // Every lot receipt transaction points at the one shared lot row.
        Assert.All(read.Set<ItemTransaction>().Where(t => t.ItemMasterID == lot.IDItemMaster), t => Assert.Equal((lotRow.IDItemLotSerial, 1.50m), (t.ItemLotSerialID.Value, t.TransactionCost)));
    }

    [Fact]
    public void Physical_count_issues_or_receives_the_difference()
    {
        var item = Item("W-1", averageCost: 2m);
        var location = Location(item, "MAIN", 10);

        // Counting 7 against 10 on hand issues the shortfall of 3; counting 12 against 7 then
        // receives the excess of 5.
        Assert.True(logic.PhysicalCount(7, item.IDItemMaster, location.IDItemLocation));
        Assert.Equal(7m, Stored<ItemLocation>(l => true).Quantity);
        Assert.True(logic.PhysicalCount(12, item.IDItemMaster, location.IDItemLocation));
        Assert.Equal(12m, Stored<ItemLocation>(l => true).Quantity);
        // A count equal to on hand still returns true but writes no transaction, as the two-row
        // list below shows; an unknown location returns false.
        Assert.True(logic.PhysicalCount(12, item.IDItemMaster, location.IDItemLocation));
        Assert.False(logic.PhysicalCount(12, item.IDItemMaster, 9999));

        using var read = Reread();
        Assert.Equal(new[] { ("CI", 3m), ("CR", 5m) }, read.Set<ItemTransaction>().OrderBy(t => t.IDItemTransaction).Select(t => new { t.ItemTransactionTypeSys, t.Quantity }).AsEnumerable().Select(t => (t.ItemTransactionTypeSys, t.Quantity)));
        // The count receipt of 5 leaves the average cost at its seeded 2.
        Assert.Equal(2m, read.Set<ItemMaster>().Single().AverageCost);
    }

    [Fact]
    public void AdjustAverageCost_revalues_on_hand_stock_and_posts_the_difference()
    {
        Defaults();
        var item = Item("W-1", averageCost: 4.00m);
        Location(item, "MAIN", 15);
        Location(item, "BACK", 5);

        // On hand across both locations is 15 + 5 = 20, so raising the cost from 4.00 to 5.50
        // posts 20 × 1.50 = 30.00 against the ItemMaster record.
        Assert.True(logic.AdjustAverageCost(item.IDItemMaster, 5.50m, new DateTime(2026, 8, 1)));
        Assert.Equal(new[] { (1300, "Debit", 30.00m), (5200, "Credit", 30.00m) }, PostedLines("ItemMaster", item.IDItemMaster));
        // Lowering to 5.00 swaps the sides: 20 × 0.50 = 10.00 is credited to 1300. Skip(2) drops
        // the earlier pair, and a null date is accepted.
        Assert.True(logic.AdjustAverageCost(item.IDItemMaster, 5.00m, null));
        Assert.Equal(new[] { (1300, "Credit", 10.00m), (5200, "Debit", 10.00m) }, PostedLines("ItemMaster", item.IDItemMaster).Skip(2));
        // Setting the cost the item already has returns false and posts nothing.
        Assert.False(logic.AdjustAverageCost(item.IDItemMaster, 5.00m, null));
        Assert.Equal(5.00m, Stored<ItemMaster>(i => true).AverageCost);
    }

    [Fact]
    public void Average_cost_calculation_and_cost_updates()
    {
        // Weighted average of on-hand and incoming stock: (20 × 5.00 + 10 × 8.00) / 30 = 6.00.
        // With −5 on hand the result is the incoming 8.00, so negative stock carries no weight.
        Assert.Equal(6.00m, logic.CalculateAverageCost(20, 5.00m, 10, 8.00m));
        Assert.Equal(8.00m, logic.CalculateAverageCost(-5, 5.00m, 10, 8.00m));
        var item = Item("W-1", averageCost: 5.00m);
        Location(item, "MAIN", 30);

        // The expected 6.00 matches treating the 30 on hand as already including the 10 received:
        // (20 × 5.00 + 10 × 8.00) / 30 = 6.00. Last cost becomes 8.00.
        Assert.True(logic.UpdateItemCosts(item.IDItemMaster, 10, 8.00m));
        Assert.Equal((6.00m, 8.00m), (Stored<ItemMaster>(i => true).AverageCost, Stored<ItemMaster>(i => true).LastCost));
        Assert.True(logic.UpdateLastCost(item.IDItemMaster, 9m));
        // A zero quantity is accepted, while an unknown item makes UpdateItemCosts return false.
        Assert.True(logic.UpdateAverageCost(item.IDItemMaster, 0, 1m));
        Assert.False(logic.UpdateItemCosts(9999, 1, 1));
    }
}

public class ItemMasterTests : InventoryTestBase
{
    private readonly ItemMasterLogic items;

    /// <summary>
    /// Built from the base class context and accounting logic, so each test's item logic works on
    /// that test's database.
    /// </summary>
    public ItemMasterTests() => items = new ItemMasterLogic(db, logic);

    [Fact]
    public async Task Items_are_added_read_with_figures_saved_copied_and_deleted()
    {
        // NewItemMaster with no ID gives a blank view model. The spaces around the number are
        // trimmed on add, as the read below shows.
        var vm = await items.NewItemMaster<ItemMasterVM>();
        (vm.ItemNumber, vm.ItemDescription, vm.LotSerialTypeSys, vm.FreightItem, vm.StandardPrice) = (" W-1 ", "Widget", "None", false, 9.99m);
        var id = await items.AddItemMaster(vm);
        // A location of 7 added after the item makes the read's OnHand 7, with no sales or
        // purchase order quantities.
        Location(Stored<ItemMaster>(i => true), "MAIN", 7);

        var read = await items.GetItemMaster<ItemMasterVM>(id);
        Assert.Equal(("W-1", 7m, 0m, 0m), (read.ItemNumber, read.OnHand, read.OnSalesOrders, read.OnPurchaseOrders));
        read.FreightItem = true;
        read.Stocking = true;
        // Saving with FreightItem set comes back with Stocking cleared, even though Stocking was
        // set to true.
        var saved = await items.SaveItemMaster(read);
        Assert.False(saved.Stocking);

        // Passing an existing ID copies that item as a template: number and ID are cleared and the
        // description is kept.
        var copy = await items.NewItemMaster<ItemMasterVM>(id);
        Assert.Equal((null, 0, "Widget"), (copy.ItemNumber, copy.IDItemMaster, copy.ItemDescription));
        // A lot-tracked item is saved as stocking although the view model never sets Stocking.
        var tracked = await items.AddItemMaster(new ItemMasterVM { ItemNumber = "L-1", LotSerialTypeSys = "LotReceipt" });
        Assert.True(Stored<ItemMaster>(i => i.IDItemMaster == tracked).Stocking);

        // Delete answers with a status string: EXISTS while a transaction references the item, OK
        // on removal and NOTFOUND afterwards. GetItemMaster then returns null rather than
        // throwing.
        Save(new ItemTransaction { ItemMasterID = id, ItemTransactionTypeSys = "IR", Quantity = 1 });
        Assert.Equal("EXISTS", await items.DeleteItemMaster(id));
        Assert.Equal("OK", await items.DeleteItemMaster(tracked));
        Assert.Equal("NOTFOUND", await items.DeleteItemMaster(tracked));
        Assert.Null(await items.GetItemMaster<ItemMasterVM>(tracked));
    }

    [Fact]
    public async Task Locations_refuse_a_duplicate_code_store_and_bin_and_keep_stocked_rows()
    {
        var item = Item("W-1");
        var vm = items.NewItemLocation<ItemLocationVM>(item.IDItemMaster);
        (vm.LocationCode, vm.Store, vm.Bin, vm.Active) = ("MAIN", "S1", "B1", true);
        var first = await items.SaveItemLocation(vm);
        Assert.NotNull(first);
        // A second location with the same code, store and bin is refused with null; changing only
        // the bin is enough for it to save.
        Assert.Null(await items.SaveItemLocation(new ItemLocationVM { ItemMasterID = item.IDItemMaster, LocationCode = "MAIN", Store = "S1", Bin = "B1" }));
        var second = await items.SaveItemLocation(new ItemLocationVM { ItemMasterID = item.IDItemMaster, LocationCode = "MAIN", Store = "S1", Bin = "B2", Quantity = 3 });

        var read = await items.GetItemLocation<ItemLocationVM>(first.IDItemLocation);
        read.Bin = "B3";
        Assert.Equal("B3", (await items.SaveItemLocation(read)).Bin);
        // The location still holding 3 cannot be deleted and answers ERROR, while the empty one
        // deletes.
        Assert.Equal("ERROR", await items.DeleteItemLocation(second.IDItemLocation));
        Assert.Equal("OK", await items.DeleteItemLocation(first.IDItemLocation));
        Assert.Equal("NOTFOUND", await items.DeleteItemLocation(first.IDItemLocation));
        // Unlike GetItemMaster, GetItemLocation throws RecordNotFoundException for a missing row.
        await Assert.ThrowsAsync<RecordNotFoundException>(() => items.GetItemLocation<ItemLocationVM>(first.IDItemLocation));
    }

    [Fact]
    public async Task Bill_of_materials_lines_are_numbered_read_saved_and_deleted()
    {
        var parent = Item("KIT");
        var child = Item("PART");
        // BOM line sequences step by 10: the first new line gets 10 and, once it is saved, the
        // next gets 20.
        var line = await items.NewItemBOM<ItemBOMVM>(parent.IDItemMaster);
        Assert.Equal(10, line.Sequence);
        (line.ChildItemMasterID, line.Quantity) = (child.IDItemMaster, 2);
        var saved = await items.SaveItemBOM(line);
        Assert.Equal(20, (await items.NewItemBOM<ItemBOMVM>(parent.IDItemMaster)).Sequence);

        var read = await items.GetItemBOM<ItemBOMVM>(saved.IDItemBOM);
        // The read fills ItemNumber from the child item.
        Assert.Equal(("PART", 2m), (read.ItemNumber, read.Quantity));
        read.Quantity = 3;
        await items.SaveItemBOM(read);
        Assert.Equal(3m, Stored<ItemBOM>(b => true).Quantity);
        Assert.Equal("OK", await items.DeleteItemBOM(saved.IDItemBOM));
        Assert.Equal("NOTFOUND", await items.DeleteItemBOM(saved.IDItemBOM));
    }

    [Fact]
    public async Task Receive_issue_and_transfer_of_a_lot_between_locations()
    {
        var item = Item("L-1", "LotReceipt", 2m);
        // GetReceive copies the item's tracking type into the view model; an unknown item gives
        // null, as checked at the end.
        var receive = await items.GetReceive<ItemLocationVM>(item.IDItemMaster);
        Assert.Equal("LotReceipt", receive.LotSerialTypeSys);
        (receive.Quantity, receive.LocationCode, receive.Store, receive.Bin) = (10, "A", "S1", "B1");
        // A lot-tracked receipt without a lot number is refused. With one, it saves and creates
        // location A and its lot row of 10.
        Assert.False(items.SaveReceive(receive));
        receive.LotNumber = "L1";
        Assert.True(items.SaveReceive(receive));
        var source = Stored<ItemLocation>(l => l.LocationCode == "A");
        var lotAtSource = Stored<ItemLotSerial>(l => true);

        var master = await items.GetItemMaster<ItemMasterVM>(item.IDItemMaster);
        // Issues 1 from the lot at A, so A falls from 10 to 9.
        Assert.True(items.SaveIssue(master, new List<IItemLocationViewModel<int>> { new ItemLocationVM { IDItemLocation = source.IDItemLocation, ItemLotSerialID = lotAtSource.IDItemLotSerial, IssueQuantity = 1 } }));

        var target = await items.GetTransfer<ItemLocationVM>(item.IDItemMaster);
        (target.LocationCode, target.Store, target.Bin) = ("B", "S1", "B1");
        // Transfers 4 of lot L1 from A to a new location B. Afterwards A holds 9 − 4 = 5 and B
        // holds 4, each with its own lot row carrying L1.
        var moves = new List<IItemLocationViewModel<int>> { new ItemLocationVM { IDItemLocation = source.IDItemLocation, ItemLotSerialID = lotAtSource.IDItemLotSerial, Lot = "L1", IssueQuantity = 4 } };
        Assert.True(items.SaveTransfer(target, moves));

        using var read = Reread();
        // ToDictionary throws on a repeated key, so these lookups also assert one location per
        // code and one lot row per location.
        var locations = read.Set<ItemLocation>().ToDictionary(l => l.LocationCode);
        Assert.Equal((5m, 4m), (locations["A"].Quantity, locations["B"].Quantity));
        var lots = read.Set<ItemLotSerial>().ToDictionary(l => l.ItemLocationID);
        Assert.Equal((5m, 4m, "L1"), (lots[locations["A"].IDItemLocation].Quantity, lots[locations["B"].IDItemLocation].Quantity, lots[locations["B"].IDItemLocation].LotNumber));
        Assert.Null(await items.GetReceive<ItemLocationVM>(9999));
    }
}

public class WorkOrderTests : InventoryTestBase
{
    [Fact]
    public async Task Work_order_from_a_bom_is_issued_rescaled_and_completed()
    {
        var workOrders = new WorkOrderLogic(db, logic);
        var kit = Item("KIT", averageCost: 10m);
        var bolt = Item("BOLT", averageCost: 1m);
        var plate = Item("PLATE", averageCost: 3m);
        // The kit needs 4 bolts and 1 plate per unit; only bolts are stocked.
        Save(new ItemBOM { ParentItemMasterID = kit.IDItemMaster, ChildItemMasterID = bolt.IDItemMaster, Quantity = 4, Sequence = 10 });
        Save(new ItemBOM { ParentItemMasterID = kit.IDItemMaster, ChildItemMasterID = plate.IDItemMaster, Quantity = 1, Sequence = 20 });
        var boltStock = Location(bolt, "MAIN", 50);

        var vm = workOrders.NewWorkOrderHeader<WorkOrderHeaderVM>();
        // New headers start Pending.
        Assert.Equal("Pending", vm.WorkOrderHeaderStatusSys);
        (vm.ItemMasterID, vm.Quantity, vm.IssueLocationCode, vm.ReceiptLocationCode, vm.ReceiptStore, vm.ReceiptBin) = (kit.IDItemMaster, 3, "MAIN", "FG", "S1", "B1");
        // Adding a header for 3 kits turns the BOM into lines of 4 × 3 = 12 bolts and 1 × 3 = 3
        // plates. A header with nothing filled in is refused with null.
        var id = (await workOrders.AddWorkOrderHeader(vm)).Value;
        Assert.Null(await workOrders.AddWorkOrderHeader(new WorkOrderHeaderVM()));

        var lines = Reread().Set<WorkOrderItem>().OrderBy(w => w.IDWorkOrderItem).ToList();
        Assert.Equal(new[] { (bolt.IDItemMaster, 12m), (plate.IDItemMaster, 3m) }, lines.Select(l => (l.ItemMasterID, l.QuantityNeeded)));

        var header = await workOrders.GetWorkOrderHeader<WorkOrderHeaderVM>(id);
        // The read supplies the kit's item number and a TemporaryGUID, which NewIssue takes later.
        Assert.Equal(("KIT", true), (header.ItemNumber, header.TemporaryGUID.HasValue));
        // SaveAccept returns null while IssueLocation is empty. Once it is filled, the call
        // returns the ID and the status becomes Accepted.
        Assert.Null(await workOrders.SaveWorkOrderHeader(header, "SaveAccept"));
        header.IssueLocation = "Main warehouse";
        Assert.Equal(id, await workOrders.SaveWorkOrderHeader(header, "SaveAccept"));
        Assert.Equal("Accepted", Stored<WorkOrderHeader>(w => true).WorkOrderHeaderStatusSys);

        var issue = await workOrders.NewIssue<WorkOrderItemVM>(lines[0].IDWorkOrderItem, 5, "MAIN", header.TemporaryGUID);
        Assert.Equal(("BOLT", 5m), (issue.Item, issue.IssueQuantity));
        // SaveIssue returns the total issued across the rows, 5 + 0 = 5, and takes it from the
        // bolt stock: 50 → 45.
        Assert.Equal(5m, await workOrders.SaveIssue(issue, new List<ItemLocationVM> { new() { IDItemLocation = boltStock.IDItemLocation, IssueQuantity = 5 }, new() { IDItemLocation = boltStock.IDItemLocation, IssueQuantity = 0 } }));
        Assert.Equal(45m, Stored<ItemLocation>(l => l.IDItemLocation == boltStock.IDItemLocation).Quantity);
        var wi = Stored<ItemTransaction>(t => true);
        // Only one transaction exists, so the zero-quantity row wrote nothing. That transaction
        // links to the work-order line as RecordID and to the header as ParentID.
        Assert.Equal(("WI", "WorkOrderItem", lines[0].IDWorkOrderItem, (int?)id), (wi.ItemTransactionTypeSys, wi.TableName, wi.RecordID, wi.ParentID));

        // Dropping to 2 kits rescales the needed quantities to 4 × 2 = 8 and 1 × 2 = 2 while
        // keeping the 5 already issued. The unknown number NOPE gives ERROR.
        Assert.Equal("OK", await workOrders.ChangeOrderQuantity(id, "KIT", 2));
        lines = Reread().Set<WorkOrderItem>().OrderBy(w => w.IDWorkOrderItem).ToList();
        Assert.Equal(new[] { (8m, 5m), (2m, 0m) }, lines.Select(l => (l.QuantityNeeded, l.QuantityIssued)));
        Assert.Equal("ERROR", await workOrders.ChangeOrderQuantity(id, "NOPE", 2));

        header = await workOrders.GetWorkOrderHeader<WorkOrderHeaderVM>(id);
        header.ReceiptLocation = "Finished goods";
        // With ReceiptLocation filled, SaveComplete marks the header Complete and receives the
        // current 2 kits at FG with a WR transaction.
        Assert.Equal(id, await workOrders.SaveWorkOrderHeader(header, "SaveComplete"));
        Assert.Equal("Complete", Stored<WorkOrderHeader>(w => true).WorkOrderHeaderStatusSys);
        Assert.Equal(2m, Stored<ItemLocation>(l => l.ItemMasterID == kit.IDItemMaster && l.LocationCode == "FG").Quantity);
        Assert.Equal("WR", Stored<ItemTransaction>(t => t.ItemMasterID == kit.IDItemMaster).ItemTransactionTypeSys);
    }

    [Fact]
    public async Task Work_order_lines_are_edited_reloaded_and_deleted()
    {
        var workOrders = new WorkOrderLogic(db, logic);
        var kit = Item("KIT");
        var other = Item("KIT2");
        var part = Item("PART");
        Save(new ItemBOM { ParentItemMasterID = other.IDItemMaster, ChildItemMasterID = part.IDItemMaster, Quantity = 2, Sequence = 10 });
        // KIT has no BOM, so this header starts with no lines; KIT2's BOM is used later by
        // ReloadBOMItems.
        var id = (await workOrders.AddWorkOrderHeader(new WorkOrderHeaderVM { ItemMasterID = kit.IDItemMaster, Quantity = 5 })).Value;

        var line = workOrders.NewWorkOrderItem<WorkOrderItemVM>(id);
        (line.ItemMasterID, line.QuantityNeeded) = (part.IDItemMaster, 1);
        // A line with only ItemMasterID set is refused with null; it saves once ItemNumber is set
        // too.
        Assert.Null(await workOrders.SaveWorkOrderItem(line));
        line.ItemNumber = "PART";
        var lineId = (await workOrders.SaveWorkOrderItem(line)).Value;
        var read = await workOrders.GetWorkOrderItem<WorkOrderItemVM>(lineId);
        Assert.Equal(("PART", 1m), (read.ItemNumber, read.QuantityNeeded));
        Assert.Equal("OK", await workOrders.DeleteWorkOrderItem(lineId));
        Assert.Equal("NOTFOUND", await workOrders.DeleteWorkOrderItem(lineId));
        await Assert.ThrowsAsync<RecordNotFoundException>(() => workOrders.GetWorkOrderItem<WorkOrderItemVM>(lineId));

        // Reloading from KIT2's BOM leaves one line of 2 × 5 = 10 parts, the header quantity times
        // the BOM quantity. An unknown header gives ERROR.
        Assert.Equal("SUCCESS", await workOrders.ReloadBOMItems(id, "KIT2"));
        Assert.Equal((part.IDItemMaster, 10m), Reread().Set<WorkOrderItem>().Select(w => new { w.ItemMasterID, w.QuantityNeeded }).AsEnumerable().Select(w => (w.ItemMasterID, w.QuantityNeeded)).Single());
        Assert.Equal("ERROR", await workOrders.ReloadBOMItems(9999, "KIT2"));
        // Deleting the header also removes its lines, as the empty table at the end shows.
        Assert.Equal("OK", await workOrders.DeleteWorkOrderHeader(id));
        Assert.Equal("NOTFOUND", await workOrders.DeleteWorkOrderHeader(id));
        Assert.Empty(Reread().Set<WorkOrderItem>());
    }
}

public class MassAdjustmentAndImportTests : InventoryTestBase
{
    [Fact]
    public async Task Mass_adjustment_sets_price_and_average_cost()
    {
        Defaults();
        var item = Item("W-1", averageCost: 2m);
        Location(item, "MAIN", 10);
        var adjustments = new MassAdjustmentLogic(db, logic);

        // An empty list and a row with no Field each return a message instead of OK.
        Assert.Equal("No Rows Selected", await adjustments.InventoryAdjustmentSave(new()));
        Assert.Equal("No field selected.", await adjustments.InventoryAdjustmentSave(new() { new MassAdjustmentVM { IDItemMaster = item.IDItemMaster } }));
        // Each row names one field by the key the logic matches, used exactly as written here. A
        // null NewValue is accepted in the batch.
        var rows = new List<IInventoryMassAdjustmentViewModel<int>>
        {
            new MassAdjustmentVM { IDItemMaster = item.IDItemMaster, Field = "Price", NewValue = 12.50m },
            new MassAdjustmentVM { IDItemMaster = item.IDItemMaster, Field = "AvgCost", NewValue = 3m },
            new MassAdjustmentVM { IDItemMaster = item.IDItemMaster, Field = "SafteyStock", NewValue = 4m },
            new MassAdjustmentVM { IDItemMaster = item.IDItemMaster, Field = "LastCost", NewValue = null }
        };
        Assert.Equal("OK", await adjustments.InventoryAdjustmentSave(rows));

        var stored = Stored<ItemMaster>(i => true);
        Assert.Equal((12.50m, 3m, 4m), (stored.StandardPrice, stored.AverageCost, stored.SafetyStock));
        // The AvgCost change posts 10 on hand × (3 − 2) = 10 against the item; these are the only
        // lines for this record.
        Assert.Equal(new[] { (1300, "Debit", 10m), (5200, "Credit", 10m) }, PostedLines("ItemMaster", item.IDItemMaster));
    }

    /// <summary>
    /// Header row built from the property names of InventoryColumnFormat, the column layout Run
    /// checks.
    /// </summary>
    private static readonly object[] Header = typeof(BaseInventoryImportLogic<int>.InventoryColumnFormat).GetProperties().Select(p => (object)p.Name).ToArray();

    /// <summary>
    /// One data row with a value per header column; only number, description, group and tracking
    /// type vary, and the rest are fixed sample values.
    /// </summary>
    private static object[] Row(string number, string description, string group, string lotSerial = "None")
        => new object[] { number, description, 1.5, 2.5, 3.5, 9.99, group, true, true, false, true, true, "RAW", "EA", "0123", 1.25, null, 2, 10, lotSerial };

    [Fact]
    public void Inventory_import_creates_items_and_codes_and_reports_bad_rows()
    {
        Save(new CodeItemGroup { Code = "HW", Description = "Hardware", Active = true, Sequence = 7 });
        var file = Workbook(Header, Row("W-1", "Widget", "Hardware"), Row(null, "No number", "HW"), Row("W-1", "Widget again", "HW"), Row("W-2", "Gadget", "TOOLS", "Bogus"));

        var result = new InventoryImportLogic(db).Run(file);

        Assert.Equal("Records Attempted: 4\nRecords Imported: 2\nRecords Rejected: 2", result["Success"]);
        Assert.Equal("Item Number is Required. ", result["Error-Line3"]);
        Assert.Equal("Item already exists", result["Error-Line4"]);
        using var read = Reread();
        var items = read.Set<ItemMaster>().OrderBy(i => i.ItemNumber).ToList();
        Assert.Equal(new[] { "W-1", "W-2" }, items.Select(i => i.ItemNumber));
        // The group given as Hardware is stored as code HW.
        Assert.Equal(("HW", "RAW", "EA", 2.5m, "None", true), (items[0].ItemGroupCode, items[0].ItemTypeCode, items[0].UnitOfMeasureCode, items[0].AverageCost, items[0].LotSerialTypeSys, items[0].Sellable));
        // The unknown tracking type is stored as null rather than rejecting the row.
        Assert.Equal(("TOOLS", null), (items[1].ItemGroupCode, items[1].LotSerialTypeSys));
        // A group missing from the codes is created with the next sequence, 7 + 1 = 8. The RAW
        // item type is created once although both items use it.
        Assert.Equal(8, read.Set<CodeItemGroup>().Single(c => c.Code == "TOOLS").Sequence);
        Assert.Equal(new[] { "RAW" }, read.Set<CodeItemType>().Select(c => c.Code));
        Assert.StartsWith("InventoryImport[", items[0].AddUser);

        // Renaming the first header column makes Run return only the Format key.
        var wrongHeader = (object[])Header.Clone();
        wrongHeader[0] = "Number";
        Assert.Equal(new[] { "Format" }, new InventoryImportLogic(db).Run(Workbook(wrongHeader, Row("W-9", "x", "HW"))).Keys);
    }
}
