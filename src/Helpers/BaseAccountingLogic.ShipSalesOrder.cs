/*
 * Ships or returns sales order lines against inventory and optionally posts the resulting cost to
 * the general ledger. For each shipment detail it looks up the order line and item; stocking items
 * get their location quantity (and lot/serial quantity where tracked) adjusted, and every
 * processed item gets an item transaction whose signed cost is summed into ARCog. All changes are
 * saved once after the loop. Only then, if application defaults enable GL posting and ARCog is
 * nonzero, is a two-line inventory/clearing entry handed to PostGL. Any failure returns a message
 * in place of "Posted" before SaveChanges is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels.GLHeader;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Helpers
{
    public abstract partial class BaseAccountingLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Each detail's RecordID must be an SODetail id, and lot- or serial-tracked items need
        /// ItemLotSerialID set; the returned string is "Posted" or a failure message.
        /// </summary>
        public virtual string ShipSalesOrder(TKey SOHeaderID, List<IItemTransaction<TKey>> ShipmentDetail)
        {
            var soheader = db.SOHeader.Where(a => a.IDSOHeader.Equals(SOHeaderID)).FirstOrDefault();

            // A detail whose item master is not found, or a stocking item whose location is not
            // found, is passed over without changing this result.
            var result = "Posted";

            // Running sum of average cost times signed quantity over all processed details; sale
            // and freight lines add negative amounts and return lines add positive ones.
            var ARCog = 0M;

            if (soheader != null)
            {

                foreach (var detail in ShipmentDetail)
                {
                    // A missing order line ends the whole call immediately, so SaveChanges and GL
                    // posting are never reached for any detail.
                    var soLine = db.SODetail.Where(a => a.IDSODetail.Equals(detail.RecordID)).FirstOrDefault();

                    if (soLine == null)
                    {
                        result = "Failure: Sales Order Detail not found.";
                        return result;
                    }



                    var itemMaster = db.ItemMaster.Where(a => a.IDItemMaster.Equals(detail.ItemMasterID)).FirstOrDefault();

                    if (itemMaster != null)
                    {

                        if (itemMaster.Stocking)
                        {
                            var itemLocation = db.ItemLocation.Where(a => a.IDItemLocation.Equals(detail.ItemLocationID)).FirstOrDefault();

                            if (itemLocation != null)
                            {
                                if (itemMaster.LotSerialTypeSys != "None")
                                {
                                    // Serialized items must move exactly one unit per detail;
                                    // lot-tracked items accept any quantity.
                                    if ((itemMaster.LotSerialTypeSys == "SerialReceipt" || itemMaster.LotSerialTypeSys == "SerialShip") && detail.Quantity != 1)
                                    {
                                        result = "Invalid Quantity, Shipment failed on serialized Item: " + itemMaster.ItemNumber;
                                        return result;
                                    }

                                    
                                    var serial = db.ItemLotSerial.Where(a => a.IDItemLotSerial.Equals(detail.ItemLotSerialID)).FirstOrDefault();

                                    if (serial == null)
                                    {
                                        result = "Lot/Serial Number Not Found, Shipment failed on Item: " + itemMaster.ItemNumber;
                                        return result;
                                    }
                                    // Sale and freight lines draw the lot/serial quantity down and
                                    // returns put it back; any other line type leaves it
                                    // unchanged.
                                    if (soLine.SODetailTypeSys == "Sale" || soLine.SODetailTypeSys == "Freight")
                                    {
                                        serial.Quantity = serial.Quantity - detail.Quantity;
                                    }
                                    else if (soLine.SODetailTypeSys == "Return")
                                    {
                                        serial.Quantity = serial.Quantity + detail.Quantity;
                                    }
                                }


                                if (soLine.SODetailTypeSys == "Sale" || soLine.SODetailTypeSys == "Freight")
                                {
                                    itemLocation.Quantity = itemLocation.Quantity - detail.Quantity;
                                }
                                else if (soLine.SODetailTypeSys == "Return")
                                {
                                    itemLocation.Quantity = itemLocation.Quantity + detail.Quantity;
                                }

                                var transaction = db.ItemTransaction.New();
                                transaction.ItemMasterID = detail.ItemMasterID;
                                transaction.ItemLocationID = detail.ItemLocationID;
                                transaction.ItemLotSerialID = detail.ItemLotSerialID;
                                // The header type chooses the transaction code: "SO" for a sales
                                // order, "SR" for anything else.
                                transaction.ItemTransactionTypeSys = soheader.SOHeaderTypeSys == "Sales Order" ? "SO" : "SR";
                                transaction.TransactionCost = itemMaster.AverageCost;
                                if (soLine.SODetailTypeSys == "Sale" || soLine.SODetailTypeSys == "Freight")
                                {
                                    // Abs then negate forces an outgoing quantity whatever sign
                                    // the caller passed, e.g. 2 or -2 both become -2; returns keep
                                    // the caller's sign as given.
                                    transaction.Quantity = Math.Abs(detail.Quantity) * -1;
                                }
                                else if (soLine.SODetailTypeSys == "Return")
                                {
                                    transaction.Quantity = detail.Quantity;
                                }

                                transaction.TransactionDate = detail.TransactionDate;
                                transaction.RecordID = detail.RecordID;
                                transaction.TableName = "SODetail";
                                transaction.ParentID = SOHeaderID;
                                transaction.TemporaryGUID = detail.TemporaryGUID;


                                db.ItemTransaction.Add(transaction);

                                // Example: a sale of 3 units at average cost 10 gives Quantity -3
                                // and adds -30 to ARCog.
                                ARCog += transaction.TransactionCost * transaction.Quantity;
                            }
                        }
                        else
                        {
                            // Non-stocking items touch no location or lot/serial quantity and get
                            // no location, but they still record a transaction and add to ARCog.
                            var transaction = db.ItemTransaction.New();
                            transaction.ItemMasterID = detail.ItemMasterID;
                            transaction.ItemLocationID = null;
                            transaction.ItemTransactionTypeSys = soheader.SOHeaderTypeSys == "Sales Order" ? "SO" : "SR";
                            transaction.TransactionCost = itemMaster.AverageCost;
                            if (soLine.SODetailTypeSys == "Sale" || soLine.SODetailTypeSys == "Freight")
                            {
                                transaction.Quantity = Math.Abs(detail.Quantity) * -1;
                            }
                            else if (soLine.SODetailTypeSys == "Return")
                            {
                                transaction.Quantity = detail.Quantity;
                            }

                            transaction.TransactionDate = detail.TransactionDate;
                            transaction.RecordID = detail.RecordID;
                            transaction.TableName = "SODetail";
                            transaction.ParentID = SOHeaderID;
                            transaction.TemporaryGUID = detail.TemporaryGUID;


                            db.ItemTransaction.Add(transaction);

                            ARCog += transaction.TransactionCost * transaction.Quantity;
                        }

                    }

                }

                // One save persists every quantity change and transaction together before any GL
                // work starts.
                db.SaveChanges();

                // Only the first ApplicationDefault row is read for the posting switch and GL
                // accounts.
                var config = db.ApplicationDefault.FirstOrDefault();

                if(config != null && config.PostToGL)
                {
                    // A zero total posts nothing, e.g. a sale and a return of equal cost cancel
                    // out.
                    if(ARCog != decimal.Zero)
                    {
                        var GLList = new List<GLDetailViewModelWrapper<TKey>>();
                        var inventoryLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                        // An unset account yields the default TKey through GetValueOrDefault
                        // rather than stopping the post.
                        inventoryLine.GLDetail.GLAccountID = config.InventoryGLAccountID.GetValueOrDefault();
                        // A net sale (negative ARCog) credits inventory and debits clearing; a
                        // net return debits inventory and credits clearing, both at the positive
                        // amount.
                        if (ARCog < 0) inventoryLine.Credit = -ARCog; else inventoryLine.Debit = ARCog;
                        GLList.Add(inventoryLine);

                        // The clearing line mirrors the inventory line so debits equal credits;
                        // with ARCog -30, inventory is credited 30 and clearing debited 30.
                        var clearingLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                        clearingLine.GLDetail.GLAccountID = config.InventoryClearingGLAccountID.GetValueOrDefault();
                        if (ARCog < 0) clearingLine.Debit = -ARCog; else clearingLine.Credit = ARCog;
                        GLList.Add(clearingLine);

                        var comment = $"Sales Order Shipment {soheader.IDSOHeader}";
                        // The entry is dated with the current clock time, not the details'
                        // TransactionDate values, and is tied to the header id.
                        PostGL(DateTime.Now, "SOHeader", soheader.IDSOHeader, comment, GLList);
                    }
                }
            }
            else
            {
                // With no header found, no quantities, transactions or GL entries are touched.
                result = "Failure: Sales order was not found.";
            }

            return result;
        }
    }

   
}
