/*
 * Runs manufacturing work orders: a header for the item being built, component lines expanded from
 * that item's bill of materials, status changes, stock issue and receipt, and a PDF report.
 * AddWorkOrderHeader saves the header and then creates one line per BOM row, scaling each row's
 * quantity by the header quantity. ReloadBOMItems and ChangeOrderQuantity later rebuild or rescale
 * those lines. SaveWorkOrderHeader moves a header from the "Pending" status set by
 * NewWorkOrderHeader to "Accepted" or "Complete", and completion posts a receipt of finished
 * stock. SaveIssue posts component issues and adds them to a line's issued total. All methods
 * share one injected context and persist through its SaveChanges calls.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels.ItemMaster;
using Talrenia.Accounting.ViewModels.WorkOrderHeader;
using Talrenia.Common.EFCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;
using Talrenia.Common.Validation;
using Talrenia.TelerikReporting;
using Telerik.Reporting;

namespace Talrenia.Accounting.Helpers.Inventory
{
    /// <summary>
    /// Generic over the key type so one body of logic serves every key. The view-model type
    /// parameters on each method let callers supply their own concrete classes.
    /// </summary>
    public abstract class BaseWorkOrderHeaderLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// The context shared by every method. Changes are staged on it and written only when a
        /// method calls SaveChanges or SaveChangesAsync.
        /// </summary>
        private readonly IAccountingDbContext<TKey> db;
        /// <summary>
        /// Used for the inventory postings: ReceiveInventory on completion and IssueInventory on
        /// issue.
        /// </summary>
        public readonly BaseAccountingLogic<TKey> BaseAccountingLogic;
        public BaseWorkOrderHeaderLogic(IAccountingDbContext<TKey> db, BaseAccountingLogic<TKey> baseAccountingLogic)
        {
            this.db = db;
            this.BaseAccountingLogic = baseAccountingLogic;
        }

        /// <summary>
        /// Builds an unsaved header with StartDate and NeedBy set to the same local time, and the
        /// status set to "Pending", the first state that SaveWorkOrderHeader moves forward.
        /// </summary>
        public virtual WorkOrderHeaderViewModel NewWorkOrderHeader<WorkOrderHeaderViewModel>() where WorkOrderHeaderViewModel : class, IWorkOrderHeaderViewModel<TKey>, new()
        {
            WorkOrderHeaderViewModel vm = new WorkOrderHeaderViewModel();
            DateTime dt = DateTime.Now;
            vm.StartDate = dt;
            vm.NeedBy = dt;
            vm.WorkOrderHeaderStatusSys = "Pending";
            return vm;
        }
        /// <summary>
        /// A view model without ItemMasterID returns null and writes nothing.
        /// </summary>
        public virtual async Task<TKey?> AddWorkOrderHeader(IWorkOrderHeaderViewModel<TKey> vm)
        {
            if (vm.ItemMasterID != null)
            {
                IWorkOrderHeader<TKey> model = db.WorkOrderHeader.New();
                Reflection.ReflectionCopy(vm, model);
                db.WorkOrderHeader.Add(model);
                // The header is saved before the lines are built so that model.IDWorkOrderHeader
                // holds the stored key when each line is linked to it.
                await db.SaveChangesAsync();

                List<IItemBOM<TKey>> bomList = db.ItemBOM.Where(a => a.ParentItemMasterID.Equals(model.ItemMasterID)).ToList();
                foreach (var item in bomList)
                {
                    var newItem = db.WorkOrderItem.New();
                    newItem.ItemMasterID = item.ChildItemMasterID;
                    // Each BOM row becomes its own line: a child quantity of 2 on a header
                    // quantity of 5 gives QuantityNeeded 10.
                    newItem.QuantityNeeded = item.Quantity * model.Quantity;
                    newItem.WorkOrderHeaderID = model.IDWorkOrderHeader;
                    db.WorkOrderItem.Add(newItem);
                }
                await db.SaveChangesAsync();

                return model.IDWorkOrderHeader;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// A missing header returns null rather than throwing. Compare GetWorkOrderItem, which
        /// throws instead.
        /// </summary>
        public virtual async Task<WorkOrderHeaderViewModel> GetWorkOrderHeader<WorkOrderHeaderViewModel>(TKey id) where WorkOrderHeaderViewModel : class, IWorkOrderHeaderViewModel<TKey>, new()
        {
            WorkOrderHeaderViewModel? vm = new WorkOrderHeaderViewModel();

            var header = await db.WorkOrderHeader.Where(a => id.Equals(a.IDWorkOrderHeader)).FirstOrDefaultAsync();
            if (header != null)
            {
                Reflection.ReflectionCopy(header, vm);
                // Item and location lookups go by primary key. When one is not found, its display
                // field keeps whatever value the copy gave it.
                var item = db.ItemMaster.Find(header.ItemMasterID);
                if (item != null)
                {
                    vm.ItemNumber = item.ItemNumber ?? "";
                    vm.ItemDescription = item.ItemDescription ?? "";

                }
                var issuelocation = db.CodeLocation.Find(vm.IssueLocationCode);
                if (issuelocation != null)
                {
                    vm.IssueLocation = issuelocation.Description ?? "";
                }
                var receiptlocation = db.CodeLocation.Find(vm.ReceiptLocationCode);
                if (receiptlocation != null)
                {
                    vm.ReceiptLocation = receiptlocation.Description ?? "";
                }
                // A fresh GUID is issued on every load, so two loads of the same header never
                // share one. NewIssue carries it into the issue view model.
                vm.TemporaryGUID = Guid.NewGuid();
                return vm;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// btnSave picks the action: "SaveAccept", "SaveComplete", or any other value for a plain
        /// save. Both named actions return null without saving when the matching location
        /// description is null.
        /// </summary>
        public virtual async Task<TKey?> SaveWorkOrderHeader<WorkOrderHeaderViewModel>(WorkOrderHeaderViewModel vm, string btnSave) where WorkOrderHeaderViewModel : class, IWorkOrderHeaderViewModel<TKey>, new()
        {

            if (btnSave == "SaveAccept" && vm.IssueLocation == null)
            {
                return null;
            }
            if (btnSave == "SaveComplete" && vm.ReceiptLocation == null)
            {
                return null;
            }
            IWorkOrderHeader<TKey> model = await db.WorkOrderHeader.FindAsync(vm.IDWorkOrderHeader);
            // The copy from the view model happens before the status is set, so the status written
            // below replaces any status value that came from the view model.
            Reflection.ReflectionCopy(vm, model);

            if (btnSave == "SaveAccept")
            {
                model.WorkOrderHeaderStatusSys = "Accepted";
                model.Accepted = DateTime.Now;
            }
            if (btnSave == "SaveComplete")
            {
                IItemMaster<TKey> finishedItem = await db.ItemMaster.FindAsync(vm.ItemMasterID);
                if (finishedItem == null) return null;
                // Receives the header quantity of the finished item into the header's receipt
                // location, store and bin, tagged "WR". A missing finished item returns null
                // before any status change.
                BaseAccountingLogic.ReceiveInventory(model.Quantity, finishedItem.IDItemMaster, model.ReceiptLocationCode, model.ReceiptStore, model.ReceiptBin, DateTime.Now, null, null, "WR");
                model.WorkOrderHeaderStatusSys = "Complete";
            }
            await db.SaveChangesAsync();

            return model.IDWorkOrderHeader;
        }
        /// <summary>
        /// Returns "OK" or "NOTFOUND" rather than throwing.
        /// </summary>
        public virtual async Task<string> DeleteWorkOrderHeader(TKey id)
        {
            IWorkOrderHeader<TKey>? model = await db.WorkOrderHeader.FindAsync(id);
            if (model != null)
            {
                // Lines are removed and saved before the header, so no work-order item is left
                // referring to a header that has already been deleted.
                db.WorkOrderItem.RemoveRange(db.WorkOrderItem.Where(d => id.Equals(d.WorkOrderHeaderID)));
                await db.SaveChangesAsync();

                db.WorkOrderHeader.Remove(model);
                await db.SaveChangesAsync();
                return "OK";
            }
            else
            {
                return "NOTFOUND";
            }
        }
        /// <summary>
        /// Only links the new line to its header. Nothing is saved until SaveWorkOrderItem.
        /// </summary>
        public virtual WorkOrderItemViewModel NewWorkOrderItem<WorkOrderItemViewModel>(TKey IDWorkOrderHeader) where WorkOrderItemViewModel : class, IWorkOrderItemViewModel<TKey>, new()
        {
            WorkOrderItemViewModel vm = new WorkOrderItemViewModel { WorkOrderHeaderID = IDWorkOrderHeader };
            return vm;
        }
        /// <summary>
        /// Throws RecordNotFoundException for an unknown id. An unknown item leaves ItemNumber and
        /// ItemDescription as empty strings.
        /// </summary>
        public virtual async Task<WorkOrderItemViewModel> GetWorkOrderItem<WorkOrderItemViewModel>(TKey id) where WorkOrderItemViewModel : class, IWorkOrderItemViewModel<TKey>, new()
        {
            IWorkOrderItem<TKey>? WorkOrderItem = await db.WorkOrderItem.FindAsync(id);
            if (WorkOrderItem == null) throw new RecordNotFoundException("Work Order Item not found.");
            WorkOrderItemViewModel vm = new WorkOrderItemViewModel();
            Reflection.ReflectionCopy(WorkOrderItem, vm);
            IItemMaster<TKey>? item = db.ItemMaster.Find(vm.ItemMasterID);
            vm.ItemNumber = item?.ItemNumber ?? "";
            vm.ItemDescription = item?.ItemDescription ?? "";
            return vm;
        }
        /// <summary>
        /// Works as an upsert keyed on IDWorkOrderItem: an existing line is overwritten, and an
        /// unknown id adds a new line before the copy. A null ItemNumber returns null and writes
        /// nothing.
        /// </summary>
        public virtual async Task<TKey?> SaveWorkOrderItem<WorkOrderItemViewModel>(WorkOrderItemViewModel vm) where WorkOrderItemViewModel : class, IWorkOrderItemViewModel<TKey>, new()
        {
            if (vm.ItemNumber != null)
            {
                IWorkOrderItem<TKey>? item = db.WorkOrderItem.Find(vm.IDWorkOrderItem);
                if (item == null)
                {
                    item = db.WorkOrderItem.New();
                    db.WorkOrderItem.Add(item);
                }
                Reflection.ReflectionCopy(vm, item);
                await db.SaveChangesAsync();
                return item.IDWorkOrderItem;
            }
            else
            {
                return null;
            }
        }
        public virtual async Task<string> DeleteWorkOrderItem(TKey id)
        {
            IWorkOrderItem<TKey>? model = await db.WorkOrderItem.FindAsync(id);
            if (model != null)
            {
                db.WorkOrderItem.Remove(model);
                await db.SaveChangesAsync();
                return "OK";
            }
            else
            {
                return "NOTFOUND";
            }
        }
        /// <summary>
        /// Returns "ERROR" when either the header or the item number is not found. Otherwise it
        /// repoints the header at the new item and deletes every existing line, including any
        /// issued quantities recorded on those lines, before rebuilding from the BOM.
        /// </summary>
        public virtual async Task<string> ReloadBOMItems(TKey id, string itemNumber)
        {
            var workOrder = await db.WorkOrderHeader.FindAsync(id);
            if (workOrder != null)
            {
                var parentItem = db.ItemMaster.FirstOrDefault(i => i.ItemNumber == itemNumber);
                if (parentItem != null)
                {
                    workOrder.ItemMasterID = parentItem.IDItemMaster;
                    db.SaveChanges();
                    var wOItems = db.WorkOrderItem.Where(w => w.WorkOrderHeaderID.Equals(workOrder.IDWorkOrderHeader)).ToList();
                    foreach (var wOItem in wOItems)
                    {
                        db.WorkOrderItem.Remove(wOItem);
                    }
                    db.SaveChanges();
                    // Rows are taken in Sequence order, so the new lines are added in BOM order.
                    // BOM rows whose child item no longer exists in ItemMaster are skipped.
                    var itemBOM = db.ItemBOM.Where(i => i.ParentItemMasterID.Equals(parentItem.IDItemMaster)).OrderBy(i => i.Sequence).ToList();
                    foreach (var item in itemBOM)
                    {
                        var childItem = db.ItemMaster.Find(item.ChildItemMasterID);
                        if (childItem != null)
                        {
                            var newWOItem = db.WorkOrderItem.New();
                            newWOItem.WorkOrderHeaderID = workOrder.IDWorkOrderHeader;
                            newWOItem.ItemMasterID = childItem.IDItemMaster;
                            // As in AddWorkOrderHeader, the per-unit BOM quantity is scaled by the
                            // header quantity.
                            newWOItem.QuantityNeeded = item.Quantity * workOrder.Quantity;
                            db.WorkOrderItem.Add(newWOItem);
                        }
                    }
                    db.SaveChanges();
                    return "SUCCESS";
                }
            }
            return "ERROR";
        }
        /// <summary>
        /// Builds an unsaved view model for an issue screen from the stored line, plus the
        /// requested quantity, location code and the header's temporary GUID. Item holds the item
        /// number.
        /// </summary>
        public virtual async Task<WorkOrderItemViewModel> NewIssue<WorkOrderItemViewModel>(TKey WorkOrderItemID, decimal IssueQuantity,string itemLocationCode, Guid? TemporaryGUID) where WorkOrderItemViewModel : class, IWorkOrderItemViewModel<TKey>, new()
        {
            IWorkOrderItem<TKey>? woItem = await db.WorkOrderItem.FindAsync(WorkOrderItemID);
            WorkOrderItemViewModel vm = new WorkOrderItemViewModel();
            Reflection.ReflectionCopy(woItem, vm);
            vm.IssueQuantity = IssueQuantity;
            vm.TemporaryGUID = TemporaryGUID;
            vm.ItemMasterID = woItem.ItemMasterID;
            vm.ItemLocationCode = itemLocationCode;
            var itemMaster = await db.ItemMaster.FindAsync(woItem.ItemMasterID);
            if (itemMaster != null)
            {
                vm.Item = itemMaster.ItemNumber ?? "";
                vm.ItemDescription = itemMaster.ItemDescription ?? "";
            }
            return vm;
        }
        /// <summary>
        /// Only grid rows with a positive IssueQuantity are posted, and all of them share one
        /// timestamp. For rows of 3, 0 and 2, two issues are posted and 5 is returned and added to
        /// QuantityIssued.
        /// </summary>
        public virtual async Task<decimal> SaveIssue<WorkOrderItemViewModel, ItemLocationViewModel>(WorkOrderItemViewModel vm, IList<ItemLocationViewModel> gridIssueItem) where WorkOrderItemViewModel : class, IWorkOrderItemViewModel<TKey>, new() where ItemLocationViewModel : class, IItemLocationViewModel<TKey>
        {
            DateTime dt = DateTime.Now;
            List<IItemTransaction<TKey>> itemTransactions = new List<IItemTransaction<TKey>>();
            decimal issueQuantity = 0;
            foreach (ItemLocationViewModel item in gridIssueItem.Where(a => a.IssueQuantity > 0).ToList())
            {
                // Each issue is tagged "WI" and carries the line and header ids, so every posting
                // can be traced back to this work order.
                BaseAccountingLogic.IssueInventory(item.IssueQuantity, vm.ItemMasterID, item.IDItemLocation, dt, item.ItemLotSerialID, "WI", vm.IDWorkOrderItem, vm.WorkOrderHeaderID);
                issueQuantity = issueQuantity + item.IssueQuantity;
            }
            IWorkOrderItem<TKey>? wOItem = await db.WorkOrderItem.FindAsync(vm.IDWorkOrderItem);
            // When the line is not found, the issues above are still posted but no issued total is
            // updated.
            if (wOItem != null)
            {
                wOItem.QuantityIssued = wOItem.QuantityIssued + issueQuantity;
            }
            db.SaveChanges();
            return issueQuantity;
        }
        public virtual async Task<byte[]?> PrintWorkOrder(TKey IDWorkOrderHeader,ITelerikHelper telerikHelper)
        {
            // The report receives the header key under the parameter name "WorkOrderID".
            // RenderReport's result is passed through as the PDF bytes.
            Telerik.Reporting.ParameterCollection parameters = new Telerik.Reporting.ParameterCollection { { "WorkOrderID", IDWorkOrderHeader } };
            var result = await telerikHelper.RenderReport("Work Order Report.trdp", parameters,"PDF");
            return result;
        }
        /// <summary>
        /// Looks up the parent item by the itemNumber argument, not by the header's stored
        /// ItemMasterID. It sets the new header quantity and recomputes each existing line without
        /// adding or removing any line.
        /// </summary>
        public virtual async Task<string> ChangeOrderQuantity(TKey id,string itemNumber,int quantity)
        {
            var workOrder = await db.WorkOrderHeader.FindAsync(id);
            if (workOrder != null)
            {
                var parentItem = db.ItemMaster.FirstOrDefault(i => i.ItemNumber == itemNumber);
                if (parentItem != null)
                {
                    var itemBOM = db.ItemBOM.Where(i => i.ParentItemMasterID.Equals(parentItem.IDItemMaster)).OrderBy(i => i.Sequence).ToList();
                    workOrder.Quantity = quantity;
                    var wOItems = db.WorkOrderItem.Where(w => w.WorkOrderHeaderID.Equals(workOrder.IDWorkOrderHeader)).ToList();
                    decimal itemQuantity = 0;
                    foreach (var item in wOItems)
                    {
                        // A line whose item is not among the parent's BOM children gets 0 here,
                        // which sets its needed quantity to 0; the issued quantity stays what was
                        // issued. The cast applies to the BOM Quantity that is picked.
                        itemQuantity = itemBOM.Where(i => i.ChildItemMasterID.Equals(item.ItemMasterID)).Select(a => a.Quantity).FirstOrDefault();
                        item.QuantityNeeded = quantity* itemQuantity;
                    }

                    db.SaveChanges();
                    return "OK";
                }
            }
            return "ERROR";
        }
    }
}
