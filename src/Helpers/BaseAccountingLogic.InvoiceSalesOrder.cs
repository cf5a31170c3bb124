/*
 * Turns a sales order and the item transactions of one shipment into a receivable document, then
 * updates the order's status and, when enabled, posts a journal entry. InvoiceSalesOrder saves the
 * new receivable header first so its ID can be stamped on detail lines and item transactions. It
 * then builds detail lines from the matching order lines, links the shipment's transactions
 * through their shared temporary GUID, and totals the document through
 * CalculateSalesInvoiceTotals. Last, it builds debit and credit lines for PostGL. Several
 * SaveChanges calls separate these steps, and later steps read values that earlier ones stored.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;
using Talrenia.Accounting.ViewModels.GLHeader;

namespace Talrenia.Accounting.Helpers
{
    public abstract partial class BaseAccountingLogic<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        #region Sales Section
     
        /// <summary>
        /// Returns the new AR header ID, or default(TKey) when no order matches SOHeaderID. Each
        /// ShipmentDetail entry's RecordID names an order line. ShipComplete true forces the order
        /// to Complete, while false or null derives the status from shipped quantities.
        /// </summary>
        public virtual TKey InvoiceSalesOrder(TKey SOHeaderID, List<IItemTransaction<TKey>> ShipmentDetail, bool? ShipComplete = false)
        {
            // When no order is found, nothing is created or saved.
            ISOHeader<TKey> soHeader = db.SOHeader.FirstOrDefault(a => a.IDSOHeader.Equals(SOHeaderID));
            TKey ret = default;
            if (soHeader != null)
            {
                IARHeader<TKey> arHeader = db.ARHeader.New();
                // Copies matching properties from the order header; the assignments below then
                // override type, link, status and dates.
                Reflection.ReflectionCopy(soHeader, arHeader);
                // Only the "Sales Return" order type yields a credit memo; every other order type
                // becomes an invoice.
                arHeader.ARHeaderTypeSys = (soHeader.SOHeaderTypeSys == "Sales Return" ? "Credit Memo" : "Invoice");
                arHeader.SOHeaderID = soHeader.IDSOHeader;
                arHeader.ARHeaderStatusSys = "Accepted";
                arHeader.InvoiceDate = DateTime.Now;
                arHeader.DueDate = GetPaymentTermDueDate(soHeader.PaymentTermID, DateTime.Now);
                arHeader.AcceptedDate = DateTime.Now;
                arHeader.TaxExempt = soHeader.TaxExempt;
                arHeader.TaxRate = soHeader.TaxRate;
                db.ARHeader.Add(arHeader);
                // Saved here so that arHeader.IDARHeader holds the stored key before it is copied
                // onto freight transactions, linked shipment transactions and detail lines.
                db.SaveChanges();
                List<IARDetail<TKey>> ARDetails = new List<IARDetail<TKey>>();
                int lineNumber = 1;
                decimal costOfGoods = 0;
                decimal subtotal = 0;
                decimal priorAmount = 0;
                foreach (IItemTransaction<TKey> detail in ShipmentDetail)
                {
                    // A shipment entry with no matching order line is skipped entirely: it gets no
                    // AR line and no freight transaction.
                    ISODetail<TKey> soDetail = db.SODetail.FirstOrDefault(a => a.IDSODetail.Equals(detail.RecordID));
                    if (soDetail == null)
                    {
                        continue;
                    }
                    // Without an item master no AR line is made, but a freight line still gets its
                    // item transaction below, with a cost of zero.
                    IItemMaster<TKey> itemMaster = db.ItemMaster.FirstOrDefault(a => a.IDItemMaster.Equals(detail.ItemMasterID));
                    if (itemMaster != null)
                    {
                        decimal quantity = 0;
                        IARDetail<TKey> arDetail = db.ARDetail.New();
                        Reflection.ReflectionCopy(soDetail, arDetail);
                        arDetail.SODetailID = soDetail.IDSODetail;
                        arDetail.ARDetailTypeSys = soDetail.SODetailTypeSys;
                        arDetail.LineNumber = lineNumber;
                        // The AR quantity is always positive; the sign is applied later from the
                        // line type when totals are summed.
                        arDetail.Quantity = Math.Abs(detail.Quantity);
                        ARDetails.Add(arDetail);
                        if (soDetail.SODetailTypeSys == "Sale" || soDetail.SODetailTypeSys == "Freight")
                        {
                            quantity = detail.Quantity;
                        }
                        else if (soDetail.SODetailTypeSys == "Return")
                        {
                            // A return counts negative whatever the incoming sign, so it lowers
                            // cost of goods: with an average cost of 4, a return of 3 or -3
                            // subtracts 12.
                            quantity = Math.Abs(detail.Quantity) * -1;
                        }
                        // A line whose type is neither Sale, Freight nor Return keeps a quantity
                        // of zero and adds no cost.
                        costOfGoods += itemMaster.AverageCost * quantity;
                        // The line number advances only when an AR line was created, so numbering
                        // stays consecutive when entries are skipped.
                        lineNumber = lineNumber + 1;
                    }

                    // Freight lines get their own item transaction here, with the shipped quantity
                    // negated and linked straight to the new header. Its type is "SO" only for a
                    // "Sales Order" header and "SR" for any other type.
                    if (soDetail.SODetailTypeSys == "Freight")
                    {
                        IItemTransaction<TKey> it = db.ItemTransaction.New();
                        it.ItemMasterID = detail.ItemMasterID;
                        it.ItemLocationID = null;
                        it.ItemTransactionTypeSys = (soHeader.SOHeaderTypeSys == "Sales Order" ? "SO" : "SR");
                        it.TransactionCost = (itemMaster != null ? itemMaster.AverageCost : 0);
                        it.Quantity = detail.Quantity * -1;
                        it.TransactionDate = detail.TransactionDate;
                        it.RecordID = detail.RecordID;
                        it.TableName = "SODetail";
                        it.ParentID = SOHeaderID;
                        it.ARHeaderID = arHeader.IDARHeader;
                        db.ItemTransaction.Add(it);
                    }
                }
                db.SaveChanges();

                if (ShipmentDetail.Any())
                {
                    // Only the first entry's TemporaryGUID is read. Every stored transaction
                    // carrying that GUID is linked to the new header and has the GUID cleared, so
                    // a later call cannot pick it up again.
                    Guid? tempGUID = ShipmentDetail.First().TemporaryGUID;
                    List<IItemTransaction<TKey>> itemTransactions = db.ItemTransaction.Where(it => it.TemporaryGUID == tempGUID).ToList();
                    foreach (IItemTransaction<TKey> trans in itemTransactions)
                    {
                        IItemTransaction<TKey> itemTransaction = db.ItemTransaction.FirstOrDefault(a => a.IDItemTransaction.Equals(trans.IDItemTransaction));
                        if (itemTransaction != null)
                        {
                            itemTransaction.ARHeaderID = arHeader.IDARHeader;
                            itemTransaction.TemporaryGUID = null;
                        }
                    }
                }
                // Details are added only now, once the header ID is known. Subtotal uses the
                // discounted price and priorAmount the regular price. Each line is rounded to two
                // places before summing; decimal rounding goes to even, so 9.995 × 3 = 29.985
                // becomes 29.98. Credit and Return lines subtract, and any other type adds
                // nothing.
                foreach (IARDetail<TKey> arDetail in ARDetails)
                {
                    arDetail.ARHeaderID = arHeader.IDARHeader;
                    db.ARDetail.Add(arDetail);
                    if (arDetail.ARDetailTypeSys == "Sale" || arDetail.ARDetailTypeSys == "Freight")
                    {
                        subtotal += Math.Round(arDetail.DiscountedPrice * arDetail.Quantity, 2);
                    }
                    else if (arDetail.ARDetailTypeSys == "Credit" || arDetail.ARDetailTypeSys == "Return")
                    {
                        subtotal -= Math.Round(arDetail.DiscountedPrice * arDetail.Quantity, 2);
                    }
                    if (arDetail.ARDetailTypeSys == "Sale" || arDetail.ARDetailTypeSys == "Freight")
                    {
                        priorAmount += Math.Round(arDetail.RegularPrice * arDetail.Quantity, 2);
                    }
                    else if (arDetail.ARDetailTypeSys == "Credit" || arDetail.ARDetailTypeSys == "Return")
                    {
                        priorAmount -= Math.Round(arDetail.RegularPrice * arDetail.Quantity, 2);
                    }
                }
                db.SaveChanges();
                ret = arHeader.IDARHeader;

                // TaxTotal and TotalAmount are read from arHeader only after this call, which runs
                // after the details have been saved.
                CalculateSalesInvoiceTotals(arHeader.IDARHeader, arHeader.TaxRate);
                decimal taxTotal = arHeader.TaxTotal;
                decimal totalAmount = arHeader.TotalAmount;
                if (ShipComplete == true)
                {
                    soHeader.SOHeaderStatusSys = "Complete";
                    soHeader.CompletedDate = DateTime.Now;
                    db.SaveChanges();
                }
                else
                {
                    soHeader.SOHeaderStatusSys = "Partial";
                    bool foundPartial = false;
                    // For each order line, every SODetail transaction is summed, including those
                    // just written, and then made absolute. With 10 ordered and transactions of -6
                    // and -4, the shipped total is 10 and the line counts as filled. Any line
                    // shipped short of its ordered quantity keeps the order Partial.
                    List<ISODetail<TKey>> soDetails = db.SODetail.Where(sd => sd.SOHeaderID.Equals(SOHeaderID)).ToList();
                    foreach (var detail in soDetails)
                    {
                        decimal totalShippedBefore = db.ItemTransaction.Where(i => i.TableName == "SODetail" && i.RecordID.Equals(detail.IDSODetail)).Sum(i => i.Quantity);
                        totalShippedBefore = Math.Abs(totalShippedBefore);
                        if(totalShippedBefore < detail.Quantity)
                        {
                            foundPartial = true;
                        }
                    }
                    if(!foundPartial)
                    {
                        soHeader.SOHeaderStatusSys = "Complete";
                        soHeader.CompletedDate = DateTime.Now;
                    }
                    db.SaveChanges();
                }
                // Only the first ApplicationDefault row is consulted. Account IDs that are not set
                // fall back to default(TKey) through GetValueOrDefault.
                IApplicationDefault<TKey> applicationDefault = db.ApplicationDefault.FirstOrDefault();
                if (applicationDefault != null && applicationDefault.PostToGL == true)
                {
                    // A zero total posts nothing. Below, each GL line is added only when its
                    // amount is positive, so negative amounts produce no line.
                    if (totalAmount != 0)
                    {
                        List<GLDetailViewModelWrapper<TKey>> glLines = new List<GLDetailViewModelWrapper<TKey>>();
                        // Revenue is credited at the regular-price amount, and the discount is
                        // debited separately below. With priorAmount 100, subtotal 90 and tax 5,
                        // revenue gets a credit of 100, tax 5, the receivable a debit of 95 if
                        // TotalAmount is 95, and discount a debit of 10.
                        if (priorAmount - taxTotal > 0)
                        {
                            GLDetailViewModelWrapper<TKey> glLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                            glLine.GLDetail.GLAccountID = applicationDefault.RevenueGLAccountID.GetValueOrDefault();
                            glLine.Credit = priorAmount;
                            glLines.Add(glLine);
                        }
                        if (taxTotal > 0)
                        {
                            GLDetailViewModelWrapper<TKey> glLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                            glLine.GLDetail.GLAccountID = applicationDefault.SalesTaxPayableGLAccountID.GetValueOrDefault();
                            glLine.Credit = taxTotal;
                            glLines.Add(glLine);
                        }
                        // Cost of goods is credited to inventory clearing here and debited to COGS
                        // further down. The two lines appear only when the cost is positive.
                        if (costOfGoods > 0)
                        {
                            GLDetailViewModelWrapper<TKey> glLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                            glLine.GLDetail.GLAccountID = applicationDefault.InventoryClearingGLAccountID.GetValueOrDefault();
                            glLine.Credit = costOfGoods;
                            glLines.Add(glLine);
                        }
                        if (totalAmount > 0)
                        {
                            GLDetailViewModelWrapper<TKey> glLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                            glLine.GLDetail.GLAccountID = applicationDefault.ARGLAccountID.GetValueOrDefault();
                            glLine.Debit = totalAmount;
                            glLines.Add(glLine);
                        }

                        if (priorAmount - subtotal > 0)
                        {
                            GLDetailViewModelWrapper<TKey> glLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                            glLine.GLDetail.GLAccountID = applicationDefault.SalesDiscountGLAccountID.GetValueOrDefault();
                            glLine.Debit = priorAmount - subtotal;
                            glLines.Add(glLine);
                        }
                        if (costOfGoods > 0)
                        {
                            GLDetailViewModelWrapper<TKey> glLine = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                            glLine.GLDetail.GLAccountID = applicationDefault.COGSGLAccountID.GetValueOrDefault();
                            glLine.Debit = costOfGoods;
                            glLines.Add(glLine);
                        }
                        // The memo carries the AR header ID. The entry is posted against the
                        // "ARHeader" table with the current time.
                        string memo = "Sales Invoice: " + arHeader.IDARHeader.ToString();
                        PostGL(DateTime.Now, "ARHeader", arHeader.IDARHeader, memo, glLines);
                    }
                }
            }
            // Holds default(TKey) when no order was found; otherwise it holds the header ID, even
            // if GL posting was skipped.
            return ret;
        }
        #endregion
    }
}
