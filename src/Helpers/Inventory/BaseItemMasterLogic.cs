/*
 * Maintains item master records, their stock locations and bill-of-material lines, and moves stock
 * between them, all over a data context keyed by a generic struct type. Read methods build a fresh
 * view model of the caller's chosen type and fill it from the stored entity with ReflectionCopy.
 * Write methods copy the input back onto a tracked or newly added entity and then call
 * SaveChangesAsync. Receive, issue and transfer hand every quantity change to the shared
 * BaseAccountingLogic instance and make no SaveChangesAsync call of their own. Deletes report
 * their outcome as status strings, while the location and BOM getters throw
 * RecordNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels.ItemMaster;
using Talrenia.Common.EFCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;
using Talrenia.Common.Validation;

namespace Talrenia.Accounting.Helpers.Inventory
{
    /// <summary>
    /// TKey is limited to value types so methods such as NewItemMaster can take an optional key as
    /// TKey?, and to IEquatable so the LINQ filters can compare keys with Equals.
    /// </summary>
    public abstract class BaseItemMasterLogic<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        private readonly IAccountingDbContext<TKey> db;
        /// <summary>
        /// Public so callers and subclasses can reach the stock-quantity and inventory-posting
        /// methods used by GetItemMaster and the movement methods.
        /// </summary>
        public readonly BaseAccountingLogic<TKey> BaseAccountingLogic;

        public BaseItemMasterLogic(IAccountingDbContext<TKey> db, BaseAccountingLogic<TKey> baseAccountingLogic)
        {
            this.db = db;
            BaseAccountingLogic = baseAccountingLogic;
        }

        #region ItemMaster

        /// <summary>
        /// With an id, an existing item acts as a template: its fields are copied into the new view
        /// model, except its key, item number and add/change audit fields, so the copy starts with
        /// its own identity. Without an id, the view model is returned empty.
        /// </summary>
        public virtual async Task<ItemMasterViewModel> NewItemMaster<ItemMasterViewModel>(TKey? id = null) where ItemMasterViewModel : class, IItemMasterViewModel<TKey>, new()
        {
            var viewModel = new ItemMasterViewModel();
            if (id.HasValue)
            {
                var itemMaster = await db.ItemMaster.Where(a => a.IDItemMaster.Equals(id)).FirstOrDefaultAsync();
                var ignoreFields = new[] { "IDItemMaster", "ItemNumber", "AddDate", "AddUser", "ChangeDate", "ChangeUser" };
                Reflection.ReflectionCopy(itemMaster, viewModel, ignoreFields);
            }
            return viewModel;
        }

        public virtual async Task<TKey> AddItemMaster(IItemMaster<TKey> vm)
        {
            // These two rules run in order, so the lot/serial rule wins. For example, FreightItem
            // true with LotSerialTypeSys "LotReceipt" ends with Stocking true. A null
            // LotSerialTypeSys also differs from "None", so it too sets Stocking true.
            if (vm.FreightItem)
            {
                vm.Stocking = false;
            }

            if (vm.LotSerialTypeSys != "None")
            {
                vm.Stocking = true;
            }

            if (!string.IsNullOrEmpty(vm.ItemNumber))
            {
                vm.ItemNumber = vm.ItemNumber.Trim();
            }

            // The entity comes from the set's New() and is filled from vm before Add. If the store
            // generates the key, EF Core writes it back during SaveChangesAsync, which is why the
            // key is read afterward.
            var record = db.ItemMaster.New();
            Reflection.ReflectionCopy(vm, record);
            db.ItemMaster.Add(record);
            await db.SaveChangesAsync();
            return record.IDItemMaster;
        }

        /// <summary>
        /// Returns null rather than throwing when the id is unknown. On-order, on-sales-order and
        /// on-hand figures are computed fresh on each call through BaseAccountingLogic. The freight
        /// rule changes only the returned view model, not the stored row.
        /// </summary>
        public virtual async Task<ItemMasterViewModel> GetItemMaster<ItemMasterViewModel>(TKey id) where ItemMasterViewModel : class, IItemMasterViewModel<TKey>, new()
        {
            var viewModel = new ItemMasterViewModel();
            var model = await db.ItemMaster.Where(a => a.IDItemMaster.Equals(id)).FirstOrDefaultAsync();
            if (model != null)
            {
                Reflection.ReflectionCopy(model, viewModel);
                viewModel.OnPurchaseOrders = BaseAccountingLogic.GetItemOnPurchaseOrders(viewModel.IDItemMaster);
                viewModel.OnSalesOrders = BaseAccountingLogic.GetItemOnSalesOrders(viewModel.IDItemMaster);
                viewModel.OnHand = BaseAccountingLogic.GetItemOnHand(viewModel.IDItemMaster);
                if (viewModel.FreightItem)
                {
                    viewModel.Stocking = false;
                }
                return viewModel;
            }
            return null;
        }

        /// <summary>
        /// FindAsync first checks entities the context already tracks, then queries. Everything on
        /// vm is copied over the record, so vm must carry every field, not just edited ones. Unlike
        /// AddItemMaster, no lot/serial rule sets Stocking here; only the freight rule clears it.
        /// </summary>
        public virtual async Task<IItemMaster<TKey>> SaveItemMaster<ItemMasterViewModel>(ItemMasterViewModel vm) where ItemMasterViewModel : class, IItemMasterViewModel<TKey>, new()
        {
            var record = await db.ItemMaster.FindAsync(vm.IDItemMaster);
            if (record == null) return null;
            Reflection.ReflectionCopy(vm, record);
            if (!string.IsNullOrEmpty(record.ItemNumber))
            {
                record.ItemNumber = record.ItemNumber.Trim();
            }
            if (record.FreightItem)
            {
                record.Stocking = false;
            }

            await db.SaveChangesAsync();
            return record;
        }

        public virtual async Task<string> DeleteItemMaster(TKey id)
        {
            var record = await db.ItemMaster.Where(a => a.IDItemMaster.Equals(id)).FirstOrDefaultAsync();
            // Evaluated before the null check, so an unknown id still runs the transaction query,
            // but "NOTFOUND" takes precedence over "EXISTS".
            var hasTransactions = db.ItemTransaction.Any(e => e.ItemMasterID.Equals(id));
            if (record == null)
            {
                return "NOTFOUND";
            }
            if (hasTransactions)
            {
                return "EXISTS";
            }
            db.ItemMaster.Remove(record);
            await db.SaveChangesAsync();
            return "OK";
        }

        #endregion ItemMaster

        #region ItemLocation

        /// <summary>
        /// Only seeds the parent item key; nothing is read from or written to the database.
        /// </summary>
        public virtual ItemLocationViewModel NewItemLocation<ItemLocationViewModel>(TKey ItemMasterID) where ItemLocationViewModel : class, IItemLocationViewModel<TKey>, new()
        {
            var viewModel = new ItemLocationViewModel();
            viewModel.ItemMasterID = ItemMasterID;
            return viewModel;
        }

        public virtual async Task<ItemLocationViewModel> GetItemLocation<ItemLocationViewModel>(TKey id) where ItemLocationViewModel : class, IItemLocationViewModel<TKey>, new()
        {
            var model = await db.ItemLocation.FindAsync(id);
            if (model == null)
            {
                throw new RecordNotFoundException("Item Location not found.");
            }

            var viewModel = new ItemLocationViewModel();
            Reflection.ReflectionCopy(model, viewModel);
            return viewModel;
        }

        public virtual async Task<IItemLocation<TKey>> SaveItemLocation<ItemLocation>(ItemLocation model) where ItemLocation : class, IItemLocation<TKey>, new()
        {
            // A location counts as a duplicate when another row of the same item, excluded by its
            // own key, has equal LocationCode, Store and Bin. In that case nothing is saved and
            // null is returned.
            var exist = db.ItemLocation.Any(a => a.ItemMasterID.Equals(model.ItemMasterID) 
            && !a.IDItemLocation.Equals(model.IDItemLocation) 
            && a.LocationCode == model.LocationCode
            && a.Store == model.Store
            && a.Bin==model.Bin);

            if (exist)
            {
                return null;
            }

            // Upsert: an unknown key adds a new entity, which is then filled by the copy. The
            // change tracker picks up the copied values at SaveChangesAsync.
            var record = db.ItemLocation.Find(model.IDItemLocation);
            if (record == null)
            {
                record = db.ItemLocation.New();
                db.ItemLocation.Add(record);
            }
            Reflection.ReflectionCopy(model, record);
            await db.SaveChangesAsync();
            return record;
        }

        public virtual async Task<string> DeleteItemLocation(TKey id)
        {
            var record = await db.ItemLocation.FindAsync(id);
            if (record == null)
            {
                return "NOTFOUND";
            }

            // Only a positive quantity blocks deletion; a zero or negative quantity does not. Any
            // transaction or physical-count detail on the location also blocks it with "ERROR".
            var hasQuantity = record.Quantity > 0;
            var hasTransactions = db.ItemTransaction.Any(a => a.ItemLocationID.Equals(id));
            var hasDetails = db.ItemPhysicalDetail.Any(a => a.ItemLocationID.Equals(id));
            if (hasQuantity || hasTransactions || hasDetails)
            {
                return "ERROR";
            }

            db.ItemLocation.Remove(record);
            await db.SaveChangesAsync();
            return "OK";
        }

        #endregion ItemLocation

        #region ItemBOM

        public virtual async Task<ItemBOMViewModel> NewItemBOM<ItemBOMViewModel>(TKey ItemMasterID) where ItemBOMViewModel : class, IItemBOMViewModel<TKey>, new()
        {
            var viewModel = new ItemBOMViewModel();
            // The query has no OrderBy, so "last" means the final row in whatever order the
            // database returns.
            var bom = await db.ItemBOM.Where(e => e.ParentItemMasterID.Equals(ItemMasterID)).ToListAsync();
            int seq;
            // The next sequence is the last line's plus 10, or 10 for an empty list. For example,
            // rows returned as 10, 20, 30 give 40.
            if (bom.Count() > 0)
            {
                var last = bom[bom.Count() - 1];
                seq = last.Sequence + 10;
            }
            else
            {
                seq = 10;
            }

            viewModel.Sequence = seq;
            viewModel.ParentItemMasterID = ItemMasterID;
            return viewModel;
        }

        public virtual async Task<ItemBOMViewModel> GetItemBOM<ItemBOMViewModel>(TKey id) where ItemBOMViewModel : class, IItemBOMViewModel<TKey>, new()
        {
            var model = await db.ItemBOM.FindAsync(id);
            if (model == null)
            {
                throw new RecordNotFoundException("Item BOM not found.");
            }

            var viewModel = new ItemBOMViewModel();
            Reflection.ReflectionCopy(model, viewModel);
            // The item number and description shown come from the child item, not from the parent
            // the BOM line belongs to.
            var masterItem = db.ItemMaster.Find(viewModel.ChildItemMasterID);
            viewModel.ItemDescription = masterItem.ItemDescription;
            viewModel.ItemNumber = masterItem.ItemNumber;
            return viewModel;
        }

        /// <summary>
        /// Same upsert pattern as SaveItemLocation, but with no duplicate check, so one child can
        /// appear on several lines.
        /// </summary>
        public virtual async Task<IItemBOM<TKey>> SaveItemBOM<ItemBOM>(ItemBOM model) where ItemBOM : class, IItemBOM<TKey>, new()
        {
            var record = db.ItemBOM.Find(model.IDItemBOM);
            if (record == null)
            {
                record = db.ItemBOM.New();
                db.ItemBOM.Add(record);
            }
            Reflection.ReflectionCopy(model, record);
            await db.SaveChangesAsync();
            return record;
        }

        public virtual async Task<string> DeleteItemBOM(TKey id)
        {
            var model = await db.ItemBOM.FindAsync(id);
            if (model == null)
            {
                return "NOTFOUND";
            }

            db.ItemBOM.Remove(model);
            await db.SaveChangesAsync();
            return "OK";
        }

        #endregion ItemBOM

        public virtual async Task<ItemLocationViewModel> GetReceive<ItemLocationViewModel>(TKey id) where ItemLocationViewModel : class, IItemLocationViewModel<TKey>, new()
        {
            var itemLocation = new ItemLocationViewModel();

            var itemMaster = await db.ItemMaster.Where(e => e.IDItemMaster.Equals(id)).FirstOrDefaultAsync();
            if (itemMaster != null)
            {
                itemLocation.ItemMasterID = itemMaster.IDItemMaster;
                itemLocation.LotSerialTypeSys = itemMaster.LotSerialTypeSys;
                // Serial-tracked receipts default to a quantity of 1; other types leave the view
                // model's default.
                if (itemMaster.LotSerialTypeSys == "SerialReceipt")
                {
                    itemLocation.Quantity = 1;
                }
            }
            else
            {
                return null;
            }

            return itemLocation;
        }

        public virtual bool SaveIssue<ItemMasterViewModel>(ItemMasterViewModel vm, List<IItemLocationViewModel<TKey>> issues) where ItemMasterViewModel : class, IItemMasterViewModel<TKey>, new()
        {
            var issuedAny = false;
            // One timestamp is shared by every issue in the batch.
            var dt = DateTime.Now;

            // Lines with zero or negative IssueQuantity are skipped. The method returns true if at
            // least one IssueInventory call succeeds, and failed lines are otherwise not reported;
            // vm supplies only the item key.
            foreach (var iss in issues.Where(a => a.IssueQuantity > 0).ToList())
            {
                var ok = BaseAccountingLogic.IssueInventory(iss.IssueQuantity, vm.IDItemMaster, iss.IDItemLocation, dt, iss.ItemLotSerialID, "II");
                if (ok)
                {
                    issuedAny = true;
                }
            }

            return issuedAny;
        }

        public virtual bool SaveReceive<ItemLocationViewModel>(ItemLocationViewModel vm) where ItemLocationViewModel : class, IItemLocationViewModel<TKey>, new()
        {
            var ok = false;
            // Receipts need a positive quantity, a known item, and a non-blank lot number for
            // "LotReceipt" or serial number for "SerialReceipt" items. Other lot/serial types are
            // not checked. The result does not depend on what ReceiveInventory does, once it is
            // called.
            if (vm.Quantity > 0)
            {
                var master = db.ItemMaster.Find(vm.ItemMasterID);
                if (master != null)
                {
                    if (master.LotSerialTypeSys == "LotReceipt")
                    {
                        if (string.IsNullOrWhiteSpace(vm.LotNumber))
                        {
                            return ok;
                        }
                    }
                    else if (master.LotSerialTypeSys == "SerialReceipt")
                    {
                        if (string.IsNullOrWhiteSpace(vm.SerialNumber))
                        {
                            return ok;
                        }
                    }

                    var dt = DateTime.Now;
                    BaseAccountingLogic.ReceiveInventory(vm.Quantity, vm.ItemMasterID, vm.LocationCode, vm.Store, vm.Bin, dt, vm.LotNumber, vm.SerialNumber, "IR");
                    ok = true;
                }
            }

            return ok;
        }

        /// <summary>
        /// Same as GetReceive but without the serial quantity default; the caller picks source
        /// locations and a destination.
        /// </summary>
        public virtual async Task<ItemLocationViewModel> GetTransfer<ItemLocationViewModel>(TKey id) where ItemLocationViewModel : class, IItemLocationViewModel<TKey>, new()
        {
            var itemLocation = new ItemLocationViewModel();

            var itemMaster = await db.ItemMaster.Where(e => e.IDItemMaster.Equals(id)).FirstOrDefaultAsync();
            if (itemMaster != null)
            {
                itemLocation.ItemMasterID = itemMaster.IDItemMaster;
                itemLocation.LotSerialTypeSys = itemMaster.LotSerialTypeSys;
            }
            else
            {
                return null;
            }
            return itemLocation;
        }

        public virtual bool SaveTransfer<ItemLocationViewModel>(ItemLocationViewModel vm, List<IItemLocationViewModel<TKey>> transfers) where ItemLocationViewModel : class, IItemLocationViewModel<TKey>, new()
        {
            var err = false;
            var dt = DateTime.Now;

            // For serial items, each selected source location moves exactly one unit. The
            // destination receipt is posted only if that issue succeeded, carrying the source's
            // lot and serial.
            if (vm.LotSerialTypeSys == "SerialReceipt")
            {
                var selection = transfers.Where(a => a.SelectLocation).ToList();
                foreach (var item in selection)
                {
                    var ok = BaseAccountingLogic.IssueInventory(1, vm.ItemMasterID, item.IDItemLocation, dt, item.ItemLotSerialID, "II");
                    if (ok)
                    {
                        BaseAccountingLogic.ReceiveInventory(1, vm.ItemMasterID, vm.LocationCode, vm.Store, vm.Bin, dt, item.Lot, item.Serial, "IR");
                    }
                    else
                    {
                        err = true;
                    }
                }
            }
            else
            {
                // Non-serial transfers are grouped by lot so each lot gets one destination
                // receipt. For example, issues of 3 and 2 from lot A and 4 from lot B give
                // receipts of 5 for A and 4 for B. If the issue of 2 fails, A receives only 3.
                var issues = transfers.Where(a => a.IssueQuantity > 0).ToList();
                var qtys = from g in issues group g by g.Lot into grp select grp;
                foreach (var q in qtys)
                {
                    var newqty = 0m;
                    foreach (var item in q)
                    {
                        var ok = BaseAccountingLogic.IssueInventory(item.IssueQuantity, vm.ItemMasterID, item.IDItemLocation, dt, item.ItemLotSerialID, "II");
                        if (!ok)
                        {
                            err = true;
                        }
                        else
                        {
                            newqty += item.IssueQuantity;
                        }
                    }
                    // Skipped when every issue in the lot failed, so no receipt of zero is posted.
                    if (newqty > 0)
                        BaseAccountingLogic.ReceiveInventory(newqty, vm.ItemMasterID, vm.LocationCode, vm.Store, vm.Bin, dt, q.Key, "None", "IR");
                }
            }

            // False if any single issue failed, even though other lines may already have moved
            // stock.
            return !err;
        }
    }
}
