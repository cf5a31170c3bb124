/*
 * Posts a receipt against a purchase order, line by line. Each receipt line is checked against its
 * order detail and item. For stocking items, the location quantity is adjusted, along with a lot
 * or serial row for controlled items. Each line then gets an item transaction, and its cost is
 * added to a purchase or return total. After the lines, the header is marked Complete or Partial
 * from the recorded transactions. When application defaults turn on GL posting, inventory and
 * accrued payables entries are built from the two totals and handed to PostGL. The method returns
 * "Posted" or an error message naming the item and line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Transactions;
using Microsoft.EntityFrameworkCore;
using Talrenia.Accounting.ViewModels.GLHeader;
using Talrenia.Accounting.ViewModels.POHeader;
using Talrenia.Common;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Helpers
{
    public abstract partial class BaseAccountingLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Receive the detail lines of a purchase order
        /// </summary>
        public async Task<string> POHeaderReceiptPosting<TPOReceiptViewModel>(TKey POHeaderID, bool? ReceiveComplete, List<TPOReceiptViewModel> ReceiptDetail) where TPOReceiptViewModel : IPOReceiptViewModel<TKey>
        {
            // FindAsync gives null when no header has this key, which sends control to the
            // "Purchase order was not found" branch; this lookup runs before the transaction scope
            // below is opened.
            var poheader = await db.POHeader.FindAsync(POHeaderID);

            // Both totals sum cost times signed quantity, so the return total ends up zero or
            // negative; a return of 3 units at cost 10 adds -30 here.
            decimal totalpurchasecost = 0, totalreturncost = 0;
            // Every save below joins this transaction, so an early return for a failing line
            // rolls back the lines already processed; only the end of a full receipt commits.
            using var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled);

            if (poheader != null)
            {
                //process all the details first
                foreach (var detail in ReceiptDetail)
                {
                    // Each line starts with no location or lot, so a non-stocking or non-lot line
                    // records none in its transaction.
                    TKey? ItemLocationID = null;
                    TKey? ItemLotSerialID = null;
                    // Validation happens line by line; an early return below leaves the scope
                    // uncompleted, so no stock moves from earlier lines stay stored.
                    var orderdetail = await db.PODetail.FindAsync(detail.IDPODetail);
                    // A receipt line whose IDPODetail matches no order detail stops the whole
                    // receipt with an error message.
                    if (orderdetail != null)
                    {
                        // The item is read from the receipt line's own ItemMasterID, and a missing
                        // item ends the receipt with an "Invalid Item" message.
                        var item = await db.ItemMaster.FindAsync(detail.ItemMasterID);
                        if (item != null)
                        {
                            // Non-stocking items skip all location, lot and serial work but still
                            // get an item transaction and count toward the cost totals below.
                            if (item.Stocking)
                            {
                                if (item.LotSerialTypeSys == "SerialReceipt")
                                {
                                    // A serialized item takes exactly one unit per receipt line,
                                    // so receiving three serials needs three lines, each with its
                                    // own serial number.
                                    if (detail.ReceivedQuantity != 1)
                                    {
                                        return "Invalid Quantity, Receipt failed on serialized Item: \"" + item.ItemNumber + "\" on Line Number " + detail.LineNumber.ToString();
                                    }
                                    else if (string.IsNullOrWhiteSpace(detail.SerialNumber))
                                    {
                                        return "Missing serial number, Receipt failed on serialized Item: \"" + item.ItemNumber + "\" on Line Number " + detail.LineNumber.ToString();
                                    }
                                    else
                                    {
                                        // The duplicate search joins through ItemLocation, so it
                                        // looks at this item's serials at every location, store
                                        // and bin, not only at the target one.
                                        var isDuplicate = await (from il in db.ItemLocation
                                                                 join ils in db.ItemLotSerial on il.IDItemLocation equals ils.ItemLocationID
                                                                 where (il.ItemMasterID.Equals(item.IDItemMaster))
                                                                     && (ils.SerialNumber == detail.SerialNumber)
                                                                 select ils).AnyAsync();

                                        // A return ships back a serial that was received, so
                                        // only a purchase must bring a new one.
                                        if (isDuplicate && detail.PODetailTypeSys != "Return")
                                        {
                                            return "Serial Number already exists, Receipt failed on serialized Item: \"" + item.ItemNumber + "\" on Line Number " + detail.OrderLineNumber.ToString();
                                        }
                                    }
                                }
                                // Every stocking item needs a location code, checked after the
                                // serial checks and before any stock is touched.
                                if (string.IsNullOrWhiteSpace(detail.LocationCode))
                                {
                                    return "Missing location, Receipt failed on Item: \"" + item.ItemNumber + "\" on Line Number " + detail.LineNumber.ToString();
                                }

                                // A location row matches only when item, location code, store and
                                // bin all agree; the same location code with another bin or store
                                // is a separate row.
                                var itemlocation = await db.ItemLocation.Where(il => (il.ItemMasterID.Equals(detail.ItemMasterID))
                                                                                    && (il.LocationCode == detail.LocationCode)
                                                                                    && (il.Store == detail.Store)
                                                                                    && (il.Bin == detail.Bin)).FirstOrDefaultAsync();

                                if (itemlocation == null)
                                {
                                    // A new location row starts from this line's quantity, so a
                                    // return into a location with no row creates it with a
                                    // negative quantity, for example -2 for two units returned.
                                    var newitemlocation = db.ItemLocation.New();

                                    newitemlocation.ItemMasterID = detail.ItemMasterID;
                                    newitemlocation.LocationCode = detail.LocationCode;
                                    newitemlocation.Store = detail.Store;
                                    newitemlocation.Bin = detail.Bin;
                                    if (detail.PODetailTypeSys == "Purchase")
                                    {
                                        newitemlocation.Quantity = detail.ReceivedQuantity;
                                    }
                                    else if (detail.PODetailTypeSys == "Return")
                                    {
                                        newitemlocation.Quantity = detail.ReceivedQuantity * -1;
                                    }
                                    db.ItemLocation.Add(newitemlocation);
                                    // Saving here, before reading IDItemLocation, lets a
                                    // store-generated key be filled in for the lot or serial row
                                    // and the item transaction that follow.
                                    await db.SaveChangesAsync();
                                    ItemLocationID = newitemlocation.IDItemLocation;
                                }
                                else
                                {
                                    ItemLocationID = itemlocation.IDItemLocation;
                                    // An existing location is reactivated on any receipt; its
                                    // quantity change is only tracked here and is written by a
                                    // later SaveChangesAsync in this loop.
                                    itemlocation.Active = true;
                                    if (detail.PODetailTypeSys == "Purchase")
                                    {
                                        itemlocation.Quantity += detail.ReceivedQuantity;
                                    }
                                    else if (detail.PODetailTypeSys == "Return")
                                    {
                                        itemlocation.Quantity -= detail.ReceivedQuantity;
                                    }
                                }

                                // A LotSerialTypeSys of "None" records no lot or serial row; a
                                // value other than "None", "LotReceipt" or "SerialReceipt" also
                                // adds none, since neither branch below applies.
                                if (item.LotSerialTypeSys != "None")
                                {
                                    var uselotserial = false;

                                    if (item.LotSerialTypeSys == "LotReceipt")
                                    {
                                        if (string.IsNullOrWhiteSpace(detail.LotNumber))
                                        {
                                            return "Missing lot number, Receipt failed on lot controlled Item: \"" + item.ItemNumber + "\" on Line Number " + detail.LineNumber.ToString();
                                        }

                                        // Lots are matched only within the location just resolved,
                                        // so the same lot number received into another bin gets
                                        // its own row.
                                        var itemlotserial = await db.ItemLotSerial.Where(ils => (ils.ItemLocationID.Equals(ItemLocationID))
                                                                                            && (ils.LotNumber == detail.LotNumber)).FirstOrDefaultAsync();

                                        if (itemlotserial != null)
                                        {
                                            if (detail.PODetailTypeSys == "Purchase")
                                            {
                                                itemlotserial.Quantity += detail.ReceivedQuantity;
                                            }
                                            else if (detail.PODetailTypeSys == "Return")
                                            {
                                                itemlotserial.Quantity -= detail.ReceivedQuantity;
                                            }
                                            ItemLotSerialID = itemlotserial.IDItemLotSerial;
                                        }
                                        else
                                        {
                                            uselotserial = true;
                                        }
                                    }

                                    // Serial items always get a new row, which the duplicate check
                                    // above keeps unique among receipts (a return's row holds -1
                                    // against the received one); lot items get one only when no
                                    // lot matched.
                                    if ((item.LotSerialTypeSys == "SerialReceipt") || uselotserial)
                                    {
                                        var newlotserial = db.ItemLotSerial.New();

                                        // ItemLocationID was set on both the new-row and
                                        // existing-row paths above, so the value used here is
                                        // always the resolved location.
                                        newlotserial.ItemLocationID = ItemLocationID.GetValueOrDefault();
                                        newlotserial.LotNumber = detail.LotNumber;
                                        newlotserial.SerialNumber = detail.SerialNumber;
                                        if (detail.PODetailTypeSys == "Purchase")
                                        {
                                            newlotserial.Quantity = detail.ReceivedQuantity;
                                        }
                                        else if (detail.PODetailTypeSys == "Return")
                                        {
                                            newlotserial.Quantity = detail.ReceivedQuantity * -1;
                                        }
                                        db.ItemLotSerial.Add(newlotserial);
                                        await db.SaveChangesAsync();
                                        ItemLotSerialID = newlotserial.IDItemLotSerial;
                                    }
                                }
                            }

                            // Every line that passed the checks gets an item transaction, whether
                            // or not the item is stocking.
                            var itemtransaction = db.ItemTransaction.New();

                            itemtransaction.ItemMasterID = detail.ItemMasterID;
                            itemtransaction.ItemLocationID = ItemLocationID;
                            itemtransaction.ItemLotSerialID = ItemLotSerialID;
                            // Any header type other than exactly "Purchase Order" is recorded with
                            // the "PR" transaction type.
                            itemtransaction.ItemTransactionTypeSys = (poheader.POHeaderTypeSys == "Purchase Order") ? "PO" : "PR";
                            itemtransaction.TransactionCost = detail.Cost;
                            // Freight lines get a positive transaction quantity. However, the
                            // location and lot steps above only adjust stored quantities for
                            // "Purchase" and "Return", so freight changes no existing stock
                            // quantity.
                            if ((detail.PODetailTypeSys == "Purchase") || (detail.PODetailTypeSys == "Freight"))
                            {
                                itemtransaction.Quantity = detail.ReceivedQuantity;
                            }
                            else if (detail.PODetailTypeSys == "Return")
                            {
                                itemtransaction.Quantity = detail.ReceivedQuantity * -1;
                            }
                            itemtransaction.TransactionDate = DateTime.Now;
                            // RecordID and TableName are the keys the status check further down
                            // sums on, so each order detail's received total comes from these
                            // transactions.
                            itemtransaction.RecordID = detail.IDPODetail;
                            itemtransaction.TableName = "PODetail";
                            itemtransaction.ParentID = POHeaderID;
                            db.ItemTransaction.Add(itemtransaction);
                            await db.SaveChangesAsync();

                            // Every type other than Purchase or Freight falls into the return
                            // total, and only purchase and freight lines call UpdateItemCosts.
                            if ((detail.PODetailTypeSys == "Purchase") || (detail.PODetailTypeSys == "Freight"))
                            {
                                //update the item master cost fields
                                UpdateItemCosts(detail.ItemMasterID, detail.ReceivedQuantity, detail.Cost);
                                // With 4 units at 12.50 on a purchase line, the transaction adds
                                // 12.50 × 4 = 50 to the purchase total.
                                totalpurchasecost += (itemtransaction.TransactionCost * itemtransaction.Quantity);
                            }
                            else
                            {
                                totalreturncost += (itemtransaction.TransactionCost * itemtransaction.Quantity);
                            }
                        }
                        else
                        {
                            return "Invalid Item on Line Number " + detail.LineNumber.ToString();
                        }
                    }
                    else
                    {
                        return "Invalid Purchase Detail on Line Number " + detail.LineNumber.ToString();
                    }
                }

                //update the header to reflect the completion status
                if (ReceiveComplete == true)
                {
                    // When the caller marks the receipt complete, the order closes at once, with
                    // no comparison of received against ordered quantities.
                    poheader.POHeaderStatusSys = "Complete";
                    poheader.CompletedDate = DateTime.Now;
                    await db.SaveChangesAsync();
                }
                else
                {
                    // A null or false ReceiveComplete reaches this branch, and the header can
                    // still be raised to Complete by the check below.
                    poheader.POHeaderStatusSys = "Partial"; //so if it is not complete then we will always default to partial

                    //reset the status just in case the user does not complete all lines
                    var OutstandingOrder = false;
                    // The check reads every detail on the header, including details that were not
                    // part of this receipt.
                    var details = await (from pd in db.PODetail
                                         where (pd.POHeaderID.Equals(POHeaderID))
                                         select pd).ToListAsync();

                    if (details != null)
                    {
                        foreach (var detail in details)
                        {
                            // The sum nets purchases against returns before taking the absolute
                            // value. A detail of 10 received in full and then returned 2 sums to
                            // 8, so it is outstanding. A return detail of 3 whose transactions sum
                            // to -3 counts as 3 and is met.
                            var ReceivedQuantity = Math.Abs(db.ItemTransaction.Where(i => (i.TableName == "PODetail") && (i.RecordID.Equals(detail.IDPODetail))).Sum(i => i.Quantity));

                            if (ReceivedQuantity < detail.Quantity)
                            {
                                OutstandingOrder = true;
                            }
                        }

                        // A single short detail keeps the header at Partial; only when every
                        // detail is met is the completion date set.
                        if (!OutstandingOrder)
                        {
                            poheader.POHeaderStatusSys = "Complete";
                            poheader.CompletedDate = DateTime.Now;
                        }
                        await db.SaveChangesAsync();
                    }
                }

                //do the purchase order cost
                var defaults = await db.ApplicationDefault.FirstOrDefaultAsync();
                // With no application default row, or with PostToGL not true, no GL entries are
                // made, but the receipt still commits below.
                if (defaults != null)
                {
                    if (defaults.PostToGL == true)
                    {
                        // When every line had zero cost, or purchase and return totals are both
                        // zero, no GL posting is attempted.
                        if ((totalpurchasecost != 0) || (totalreturncost != 0))
                        {
                            var gldetails = new List<GLDetailViewModelWrapper<TKey>>();

                            if (totalpurchasecost != 0)
                            {
                                // A purchase debits inventory and credits accrued payables by the
                                // same amount, so a 50 total gives a 50 debit and a 50 credit.
                                var debit = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                                // GetValueOrDefault turns an unset default account into TKey's
                                // default value rather than failing.
                                debit.GLDetail.GLAccountID = defaults.InventoryGLAccountID.GetValueOrDefault();
                                debit.Debit = totalpurchasecost;
                                gldetails.Add(debit);
                                var credit = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                                credit.GLDetail.GLAccountID = defaults.AccruedPayablesGLAccountID.GetValueOrDefault();
                                credit.Credit = totalpurchasecost;
                                gldetails.Add(credit);
                            }

                            if (totalreturncost != 0)
                            {
                                // A return reverses the purchase entries, crediting inventory and
                                // debiting accrued payables. Math.Abs turns a return total of -30
                                // into 30 on both sides.
                                var credit = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                                credit.GLDetail.GLAccountID = defaults.InventoryGLAccountID.GetValueOrDefault();
                                credit.Credit = Math.Abs(totalreturncost);
                                gldetails.Add(credit);
                                var debit = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                                debit.GLDetail.GLAccountID = defaults.AccruedPayablesGLAccountID.GetValueOrDefault();
                                debit.Debit = Math.Abs(totalreturncost);
                                gldetails.Add(debit);
                            }

                            // The description carries the header's key, giving the GL entries a
                            // link back to this order.
                            string PostDescription = "Purchase Order Receipt " + poheader.IDPOHeader.ToString();

                            // PostGL's result is not checked, so a posting failure does not change
                            // the returned "Posted".
                            PostGL(DateTime.Now, "poheader", poheader.IDPOHeader, PostDescription, gldetails);
                        }
                    }
                }
                // This is the only commit point. Every return above it leaves the scope
                // uncompleted, so its disposal undoes all the stock, transaction and header
                // changes made so far.
                scope.Complete();
            }
            else
            {
                // A missing header returns before any line is processed or any row is written.
                return "Failure: Purchase order was not found.";
            }

            // "Posted" is returned only after the scope has been completed for an existing header.
            return "Posted";
        }
    }
}
