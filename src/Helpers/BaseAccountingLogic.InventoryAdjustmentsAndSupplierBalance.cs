/*
 * Reconciles stock and item cost with the ledger, and reports what is owed to a supplier, all
 * through the shared db context. A physical count compares the counted quantity with the stored
 * location or lot/serial quantity and passes only the difference to IssueInventory or
 * ReceiveInventory. An average-cost change saves the new cost first, then, when GL posting is
 * enabled, posts a balanced two-line entry for the cost difference times the quantity on hand. The
 * supplier balance nets accepted payables against accepted debit memos using their open amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.Helpers;
using Talrenia.Accounting.ViewModels.GLHeader;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Helpers
{
    /// <summary>
    /// Common base class for logic related to the Accounting module.
    /// </summary>
    public abstract partial class BaseAccountingLogic<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Performs a physical inventory count.
        /// </summary>
        /// <param name="Quantity">Quantity on hand for item location.</param>
        /// <param name="ItemMasterID">Primary key for item master.</param>
        /// <param name="ItemLocationID">Primary key for item location.</param>
        /// <param name="TransactionDate">Transaction date.</param>
        /// <returns>True if successful</returns>
        public virtual bool PhysicalCount(decimal Quantity, TKey ItemMasterID, TKey ItemLocationID, DateTime? TransactionDate = null, TKey? ItemLotSerialID = null)
        {
            // Stays false when no item location matches both keys, so a location that belongs to
            // another item returns false and nothing is issued or received.
            bool result = false;
            decimal LocationQuantity = 0.0M;
            // The join requires the location to belong to the given item master. FirstOrDefault
            // yields null when no row matches.
            var ItemInfo = (from im in db.ItemMaster
                            join il in db.ItemLocation
                            on im.IDItemMaster equals il.ItemMasterID
                            where im.IDItemMaster.Equals(ItemMasterID)
                            && il.IDItemLocation.Equals(ItemLocationID)
                            select new { im.AverageCost, il.Quantity }).FirstOrDefault();
            if (ItemInfo != null)
            {
                // The location quantity is the baseline for the count. A lot/serial quantity
                // replaces it only when that record is found; an unknown lot/serial ID falls back
                // to the location quantity.
                LocationQuantity = ItemInfo.Quantity;
                if (ItemLotSerialID != null)
                {
                    var ItemLotSerial = db.ItemLotSerial.Find(ItemLotSerialID);
                    if (ItemLotSerial != null)
                    {
                        LocationQuantity = ItemLotSerial.Quantity;
                    }
                }
                // With 10 stored and 7 counted, 3 are issued as "CI". With 4 stored and 7 counted,
                // 3 are received as "CR". Equal quantities return true with no transaction.
                if (LocationQuantity > Quantity)
                {
                    result = IssueInventory((LocationQuantity - Quantity), ItemMasterID, ItemLocationID, TransactionDate, ItemLotSerialID, "CI");
                }
                else if (LocationQuantity < Quantity)
                {
                    // Units added by a count are valued at the item's current average cost.
                    result = ReceiveInventory((Quantity - LocationQuantity), ItemInfo.AverageCost, ItemMasterID, ItemLocationID, TransactionDate, ItemLotSerialID, "CR");
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Adjusts an item's average cost.
        /// </summary>
        /// <param name="ItemMasterID">Primary key for item to adjust.</param>
        /// <param name="NewAverageCost">New average cost.</param>
        /// <param name="PostDate">Date the GL should be posted to.</param>
        /// <returns>True if successful</returns>
        public virtual bool AdjustAverageCost(TKey ItemMasterID, decimal NewAverageCost, DateTime? PostDate)
        {
            bool result = false;
            string Description = "";
            decimal AdjustedMoney = 0.0M;

            var im = db.ItemMaster.Find(ItemMasterID);

            if (im != null)
            {
                // Only a strict difference acts; an unchanged cost returns false and writes
                // nothing.
                if (im.AverageCost < NewAverageCost)
                {
                    // Going from 5 to 6 with 20 on hand gives 1 × 20 = 20.
                    AdjustedMoney = (NewAverageCost - im.AverageCost) * GetItemOnHand(ItemMasterID);
                    im.AverageCost = NewAverageCost;
                    // The new cost is saved before any GL work, so the result is true even when
                    // nothing is posted.
                    db.SaveChanges();
                    result = true;

                    var ad = db.ApplicationDefault.FirstOrDefault();
                    // Posting is skipped when there is no defaults row, when posting is turned
                    // off, or when nothing is on hand, which makes the amount zero.
                    if (ad != null && ad.PostToGL && AdjustedMoney != 0.00M)
                    {
                        List<GLDetailViewModelWrapper<TKey>> glds = new List<GLDetailViewModelWrapper<TKey>>();
                        var inventoryLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                        // An unset account ID becomes the default key value.
                        inventoryLine.GLDetail.GLAccountID = ad.InventoryGLAccountID.GetValueOrDefault();
                        // An increase debits inventory and credits the adjustments account by the
                        // same amount, so the entry balances.
                        inventoryLine.Debit = AdjustedMoney;
                        glds.Add(inventoryLine);
                        var adjustmentLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                        adjustmentLine.GLDetail.GLAccountID = ad.InventoryAdjustmentsGLAccountID.GetValueOrDefault();
                        adjustmentLine.Credit = AdjustedMoney;
                        glds.Add(adjustmentLine);
                        Description = "Average Cost Increased on Item: " + im.ItemNumber;
                        // A null post date posts at the current time.
                        PostGL(PostDate ?? DateTime.Now, "ItemMaster", ItemMasterID, Description, glds);
                    }
                }
                else if (im.AverageCost > NewAverageCost)
                {
                    // Going from 6 to 5 with 20 on hand gives 20. This mirrors the increase:
                    // inventory is credited and adjustments is debited.
                    AdjustedMoney = (im.AverageCost - NewAverageCost) * GetItemOnHand(ItemMasterID);
                    im.AverageCost = NewAverageCost;
                    db.SaveChanges();
                    result = true;

                    var ad = db.ApplicationDefault.FirstOrDefault();
                    if (ad != null && ad.PostToGL && AdjustedMoney != 0.00M)
                    {
                        List<GLDetailViewModelWrapper<TKey>> glds = new List<GLDetailViewModelWrapper<TKey>>();
                        var inventoryLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                        inventoryLine.GLDetail.GLAccountID = ad.InventoryGLAccountID.GetValueOrDefault();
                        inventoryLine.Credit = AdjustedMoney;
                        glds.Add(inventoryLine);
                        var adjustmentLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                        adjustmentLine.GLDetail.GLAccountID = ad.InventoryAdjustmentsGLAccountID.GetValueOrDefault();
                        adjustmentLine.Debit = AdjustedMoney;
                        glds.Add(adjustmentLine);
                        Description = "Average Cost Decreased on Item: " + im.ItemNumber;
                        PostGL(PostDate ?? DateTime.Now, "ItemMaster", ItemMasterID, Description, glds);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the current balance for a supplier.
        /// </summary>
        /// <param name="CompanyID">Supplier.</param>
        /// <returns>Balance (Invoices - Debit Memos).</returns>
        public virtual decimal GetSupplierBalance(TKey CompanyID)
        {
            // Open amount is invoice minus discount minus applied. A payable of 100 − 2 − 50 = 48
            // and a debit memo of 10 − 0 − 0 = 10 give a balance of 38. Only "Accepted" headers
            // are counted.
            decimal result = 0.0M;            
            result=
            db.APHeader
            .Where(a => a.PayToCompanyID.Equals(CompanyID)
            && a.APHeaderTypeSys == "Payable" && a.APHeaderStatusSys == "Accepted")
            .Sum(a => a.InvoiceAmount - a.DiscountAmount - a.AppliedAmount) - db.APHeader
            .Where(a => a.PayToCompanyID.Equals(CompanyID)
            && a.APHeaderTypeSys == "Debit Memo" && a.APHeaderStatusSys == "Accepted")
            .Sum(a => a.InvoiceAmount - a.DiscountAmount - a.AppliedAmount);

            return result;
        }
    }
}
