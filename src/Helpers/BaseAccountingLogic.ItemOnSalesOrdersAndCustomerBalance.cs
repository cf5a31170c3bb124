/*
 * Computes two figures from the accounting database: how much of an item is still committed on
 * open sales orders, and a customer's outstanding balance. Both query db directly and only read
 * data. Item quantity is the net of sale and return lines on Accepted or Partial orders, then
 * adjusted by item transactions recorded against the lines of Partial orders. The balance adds
 * unapplied invoices, subtracts unapplied credit memos, and then adds the uninvoiced part of open
 * sales orders and subtracts that of open returns.
 */
using System;
using System.Linq;
using Talrenia.Accounting.Data;
using Talrenia.Common;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Helpers
{
    public abstract partial class BaseAccountingLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Returns zero when the item is on no Accepted or Partial order. For example, Sale lines
        /// of 10 and 5 plus a Return line of 3 give 12 before transactions are applied.
        /// </summary>
        public virtual decimal GetItemOnSalesOrders(TKey id)
        {
            decimal result = 0;

            // The query is materialized into a list so it can be split in memory, both by line
            // type and by header status.
            var orderLines = (from d in db.SODetail
                                join h in db.SOHeader
                                on d.SOHeaderID equals h.IDSOHeader
                                where d.ItemMasterID.Equals(id) &&
                                (h.SOHeaderStatusSys == "Accepted" ||
                                h.SOHeaderStatusSys == "Partial")
                                select new
                                {
                                    detail = d,
                                    HeaderStatus = h.SOHeaderStatusSys
                                }).ToList();

            if (orderLines.Count > 0)
            {
                // Lines whose type is neither Sale nor Return are left out of both sums.
                var salesOrders = orderLines.Where(p => p.detail.SODetailTypeSys == "Sale").Sum(p => p.detail.Quantity);
                var returnOrders = orderLines.Where(p => p.detail.SODetailTypeSys == "Return").Sum(p => p.detail.Quantity);
                result += salesOrders;
                result -= returnOrders;
            }

            // Only lines on Partial orders have transactions to apply; lines on Accepted orders
            // keep their full quantity.
            var soDetailsIds = orderLines.Where(p => p.HeaderStatus == "Partial").Select(p => p.detail.IDSODetail).ToList();
            var transactions = db.ItemTransaction.Where(
                    t => t.TableName == "SODetail" &&
                    soDetailsIds.Contains(t.RecordID)).ToList();

            if (transactions.Count > 0)
            {
                // On partially delivered orders, "SR" transactions add back to the committed
                // quantity and "SO" transactions, stored negative, subtract from it when added.
                // If the Partial list is empty, Contains matches nothing and the result stays as
                // computed above.
                var returned = transactions.Where(t => t.ItemTransactionTypeSys == "SR").Sum(p => p.Quantity);
                var shipped = transactions.Where(t => t.ItemTransactionTypeSys == "SO").Sum(p => p.Quantity);
                result += returned;
                result += shipped;
            }

            // The result can be negative when returns outweigh sales.
            return result;
        }

        public virtual decimal GetCustomerBalance(TKey CompanyID)
        {
            // Each accepted invoice contributes only its unapplied remainder; for example, 1000
            // total with 300 applied adds 700.
            var totalInvoices = db.ARHeader.Where(a => a.BillToCompanyID.Equals(CompanyID) && a.ARHeaderTypeSys == "Invoice" && a.ARHeaderStatusSys == "Accepted")
                .Sum(a => a.TotalAmount - a.AppliedAmount);
            var totalCreditMemo = db.ARHeader.Where(a => a.BillToCompanyID.Equals(CompanyID) && a.ARHeaderTypeSys == "Credit Memo" && a.ARHeaderStatusSys == "Accepted")
               .Sum(a => a.TotalAmount - a.AppliedAmount);

            //all sales orders without ar invoice
            var salesOrders = db.SOHeader
            .Where(s => (s.SOHeaderStatusSys == "Accepted" || s.SOHeaderStatusSys == "Partial") && s.BillToCompanyID.Equals(CompanyID))
            .Select(s => new
            {
                s.SOHeaderTypeSys,
                SOTotal = s.TotalAmount,
                ARTotal = db.ARHeader.Where(a => a.SOHeaderID.Equals(s.IDSOHeader)
                 && (a.ARHeaderStatusSys == "Accepted" || a.ARHeaderStatusSys == "Complete"))
                 .Sum(i => (decimal?)i.TotalAmount) ?? 0
            })
            .ToList();

            // Each order counts only its uninvoiced part. An order of 1000 with 400 in accepted or
            // paid (Complete) invoices adds 600, and an order with no invoice adds its full total.
            var totalSales = salesOrders.Where(s => s.SOHeaderTypeSys == "Sales Order").Sum(s => s.SOTotal - s.ARTotal);
            // Return orders reduce the balance by their uninvoiced part, the same way sales orders
            // raise it.
            var totalReturn = salesOrders.Where(s => s.SOHeaderTypeSys == "Sales Return").Sum(s => s.SOTotal - s.ARTotal);

            // Example: unapplied invoices 700, credit memos 100, uninvoiced sales 600 and
            // uninvoiced returns 50 give 1150.
            return (totalInvoices - totalCreditMemo) + totalSales - totalReturn;
        }
    }
}
