/*
 * Computes purchasing figures from the purchase order tables and a due date from a payment term.
 * GetOpenPurchaseOrders values what a company still has open on Accepted or Partial orders,
 * netting returns against purchases, and GetItemOnPurchaseOrders works out the same in quantities
 * for one item. Both treat ItemTransaction rows whose TableName is "PODetail" as movements against
 * the detail line whose ID is in RecordID. GetPaymentTermDueDate reads one PaymentTerm and uses no
 * other member.
 */
using System;
using System.Linq;
using Talrenia.Accounting.Data;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Helpers
{
    public abstract partial class BaseAccountingLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        public virtual decimal GetOpenPurchaseOrders(TKey CompanyID)
        {
            // The nullable cast with ?? 0 makes a line with no transactions count as nothing
            // received, and ToList ends the database query so both sums below run in memory over
            // the same rows.
            var qry = db.POHeader.Join(
                        db.PODetail,
                        s => s.IDPOHeader,
                        d => d.POHeaderID,
                        (s, d) => new { s, d })
                        .Where(w =>
                            (w.s.POHeaderStatusSys == "Accepted" || w.s.POHeaderStatusSys == "Partial")
                            && w.s.POToCompanyID.Equals(CompanyID))
                        .Select(x => new
                        {
                            x.s.POHeaderTypeSys,
                            QuantityOrdered = x.d.Quantity,
                            x.d.Cost,
                            QuantityReceived = db.ItemTransaction.Where(i => i.TableName == "PODetail" && i.RecordID.Equals(x.d.IDPODetail)).Sum(rc => (decimal?)rc.Quantity) ?? 0
                        }).ToList();
            // Each line's open value is its unreceived quantity times cost, for example 10 ordered
            // and 4 received at cost 2 gives 12.
            var qryOrder = qry.Where(s => s.POHeaderTypeSys == "Purchase Order").Sum(s => (s.QuantityOrdered - s.QuantityReceived) * s.Cost);
            // Return shipments are stored negative, so adding them leaves the quantity still to
            // ship. For example, 3 returned with 1 shipped at cost 5 gives (3 + -1) * 5 = 10,
            // which is taken off the order total.
            var qryReturn = qry.Where(s => s.POHeaderTypeSys == "Purchase Return").Sum(s => (s.QuantityOrdered + s.QuantityReceived) * s.Cost);
            return qryOrder - qryReturn;
        }

        public virtual decimal GetItemOnPurchaseOrders(TKey id)
        {
            decimal val = 0;
            var orderLines = db.PODetail.Join(
                    db.POHeader,
                    d => d.POHeaderID,
                    h => h.IDPOHeader,
                    (d, h) => new { d, h })
                    .Where(s => s.d.ItemMasterID.Equals(id) &&
                        (s.h.POHeaderStatusSys == "Accepted" || s.h.POHeaderStatusSys == "Partial"))
                    .Select(x => new { detail = x.d, HeaderStatus = x.h.POHeaderStatusSys }).ToList();


            if (orderLines.Count > 0)
            {
                // Purchase lines add and Return lines subtract, so 8 purchased and 3 returned
                // gives 5.
                decimal purchased = orderLines.Where(p => p.detail.PODetailTypeSys == "Purchase").Sum(p => p.detail.Quantity);
                decimal returned = orderLines.Where(p => p.detail.PODetailTypeSys == "Return").Sum(p => p.detail.Quantity);
                val = val + purchased - returned;
            }

            // Only lines on Partial headers have their transactions taken off, so lines on
            // Accepted headers count at their full ordered quantity, and an empty ID list matches
            // no transactions.
            var poDetailIds = orderLines.Where(p => p.HeaderStatus == "Partial").Select(p => p.detail.IDPODetail).ToList();
            var transactions = db.ItemTransaction.Where(t => t.TableName == "PODetail" && poDetailIds.Contains(t.RecordID)).ToList();

            if (transactions.Count > 0)
            {
                // PO transactions (receipts, positive) and PR transactions (return shipments,
                // stored negative) are both subtracted, so each moves its line toward zero.
                decimal returnsShipped = transactions.Where(t => t.ItemTransactionTypeSys == "PR").Sum(p => p.Quantity);
                decimal received = transactions.Where(t => t.ItemTransactionTypeSys == "PO").Sum(p => p.Quantity);
                val = val - returnsShipped - received;
            }

            return val;
        }

        public virtual DateTime? GetPaymentTermDueDate(TKey PaymentTermID, DateTime BasisDate)
        {
            // When no term matches the ID the basis date itself is returned, so the result is
            // never null.
            var term = db.PaymentTerm.Find(PaymentTermID);
            DateTime dueDate;
            if (term != null)
            {
                if (term.TermTypeSys == "Prox")
                {
                    // A ClosingDay past the end of the basis month falls on its last day, for
                    // example 31 in April gives April 30.
                    dueDate = new DateTime(BasisDate.Year, BasisDate.Month, Math.Min(term.ClosingDay, DateTime.DaysInMonth(BasisDate.Year, BasisDate.Month)));
                    // A basis day on or after the closing day moves the date to the next month,
                    // for example closing day 25 with basis March 10 gives March 25, while basis
                    // March 28 gives April 25.
                    if (BasisDate.Day >= term.ClosingDay)
                        dueDate = dueDate.AddMonths(1);
                }
                else
                    dueDate = BasisDate.AddDays(term.DueDays);
            }
            else
            {
                dueDate = BasisDate;
            }
            return dueDate;
        }
    }
}
