/*
 * Applies one bulk edit to many inventory items: each row names an item and a new value, and the
 * first row's field name is checked to confirm a field was chosen. Items are looked up one at a
 * time through the database context and changed in memory, then written with one save. Validation
 * outcomes come back as status strings.
 */
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels.ItemMaster;

namespace Talrenia.Accounting.Helpers.Inventory
{
    public abstract class BaseInventoryMassAdjustmentLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        private readonly IAccountingDbContext<TKey> db;
        public readonly BaseAccountingLogic<TKey> BaseAccountingLogic;

        public BaseInventoryMassAdjustmentLogic(IAccountingDbContext<TKey> db, BaseAccountingLogic<TKey> baseAccountingLogic)
        {
            this.db = db;
            BaseAccountingLogic = baseAccountingLogic;
        }

        public virtual async Task<string> InventoryAdjustmentSave(List<IInventoryMassAdjustmentViewModel<TKey>> adjustments)
        {
            var status = "";

            // This check must come first, because on an empty list FirstOrDefault returns null and
            // reading Field would throw.
            if (adjustments.Count == 0)
            {
                status = "No Rows Selected";
                return status;
            }

            // Only the first row's Field is checked here, but the switch below uses each row's own
            // Field, and a value matching no case leaves that item unchanged.
            if (adjustments.FirstOrDefault().Field == null)
            {
                status = "No field selected.";
                return status;
            }

            foreach (var adjustment in adjustments)
            {
                var item = await db.ItemMaster.FindAsync(adjustment.IDItemMaster);
                // An id with no matching item is skipped and does not change the status.
                if (item != null)
                {
                    switch (adjustment.Field)
                    {
                        case "Price":
                            // A null NewValue keeps the current value, so a blank row leaves the
                            // item as it was.
                            item.StandardPrice = adjustment.NewValue ?? item.StandardPrice;
                            break;
                        case "StdCost":
                            item.StandardCost = adjustment.NewValue ?? item.StandardCost;
                            break;
                        case "AvgCost":
                            // Average cost is passed to BaseAccountingLogic with the current time
                            // instead of being set on the item here.
                            BaseAccountingLogic.AdjustAverageCost(item.IDItemMaster, adjustment.NewValue ?? item.AverageCost, DateTime.Now);
                            break;
                        case "LastCost":
                            item.LastCost = adjustment.NewValue ?? item.LastCost;
                            break;
                        case "ReorderQuantity":
                            item.ReorderQuantity = adjustment.NewValue ?? item.ReorderQuantity;
                            break;
                        case "SafteyStock":
                            item.SafetyStock = adjustment.NewValue ?? item.SafetyStock;
                            break;
                    }
                }
            }

            // One save after the loop writes every edited item together, and "OK" is returned even
            // when no row matched an item.
            await db.SaveChangesAsync();

            status = "OK";
            return status;
        }
    }
}
