/*
 * Computes per-customer sales figures from the sales order and AR tables, and builds the general
 * ledger lines for posting or voiding an AR invoice or credit memo. Both total methods net returns
 * or credit memos against sales. ARHeaderGLPost loads the header, its detail lines and the first
 * application defaults row. It then picks the debit or credit side for each account from the
 * document type and void flag, and passes the list to PostGL with a date and description. All
 * reads go through the shared db context.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels.GLHeader;
using Talrenia.Common.Models;
using Talrenia.Common;
using Talrenia.Common.Excel;
using Talrenia.Common.EFCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using ClosedXML.Excel;
using Telerik.Reporting;

namespace Talrenia.Accounting.Helpers
{
    public abstract partial class BaseAccountingLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// For each Accepted or Partial order billed to the company, the open amount is the order
        /// total minus the summed totals of its Accepted AR headers. The nullable Sum with ?? 0
        /// gives 0 when an order has no AR yet. Example: a sales order of 1000 with 400 invoiced
        /// and a return of 100 with nothing invoiced gives 600 - 100 = 500.
        /// </summary>
        public virtual decimal GetOpenSalesOrders(TKey CompanyID)
        {
            // Gets the sales orders that are not complete yet.
            var so = from s in db.SOHeader
                     where (s.SOHeaderStatusSys == "Accepted" || s.SOHeaderStatusSys == "Partial")
                     && s.BillToCompanyID.Equals(CompanyID)
                     select new { s.SOHeaderTypeSys, SOTotal = s.TotalAmount, ARTotal = db.ARHeader.Where(a => a.SOHeaderID.Equals(s.IDSOHeader) && a.ARHeaderStatusSys == "Accepted").Sum(i => (decimal?)i.TotalAmount) ?? 0 };

            // Materializes the query once, so the split by order type below runs in memory; orders
            // of any other type are counted in neither sum.
            var totSo = so.ToList();

            var total = totSo.Where(s => s.SOHeaderTypeSys == "Sales Order").Sum(s => s.SOTotal - s.ARTotal);
            var totalReturn = totSo.Where(s => s.SOHeaderTypeSys == "Sales Return").Sum(s => s.SOTotal - s.ARTotal);

            return total - totalReturn;
        }

        public virtual decimal GetYTDSales(TKey CompanyID)
        {
            // The current-year window comes from the local clock, so the result changes when the
            // year rolls over.
            DateTime FirstOfYear = new DateTime(DateTime.Now.Year, 1, 1);
            DateTime LastOfYear = new DateTime(DateTime.Now.Year, 12, 31);

            // Only Invoice headers in Accepted or Complete status count as sales; Credit Memo
            // headers in the same statuses are subtracted below.
            var total = db.ARHeader.Where(a => a.BillToCompanyID.Equals(CompanyID) && a.ARHeaderTypeSys == "Invoice"
                    && (a.ARHeaderStatusSys == "Accepted" || a.ARHeaderStatusSys == "Complete")
                    && a.InvoiceDate >= FirstOfYear
                    && a.InvoiceDate <= LastOfYear).Sum(a => a.TotalAmount);

            var totalReturn = db.ARHeader.Where(a => a.BillToCompanyID.Equals(CompanyID) && a.ARHeaderTypeSys == "Credit Memo"
                       && (a.ARHeaderStatusSys == "Accepted" || a.ARHeaderStatusSys == "Complete")
                       && a.InvoiceDate >= FirstOfYear
                       && a.InvoiceDate <= LastOfYear).Sum(a => a.TotalAmount);

            return total - totalReturn;
        }

        /// <summary>
        /// Returns a message string rather than throwing: a lookup failure returns early with text.
        /// When PostToGL is off it returns "Posted" and builds no lines. Otherwise it returns
        /// whatever PostGL returns. Voiding reuses the same accounts with every side reversed.
        /// </summary>
        public virtual string ARHeaderGLPost(TKey ARHeaderID, DateTime? VoidDate, bool Void = false)
        {
            var glPostResult = "";
            string ARHeaderTypeSys = null;
            var ARHeader = db.ARHeader.FirstOrDefault(a => a.IDARHeader.Equals(ARHeaderID));
            if (ARHeader == null)
                return "Invoice was not found.";

            ARHeaderTypeSys = ARHeader.ARHeaderTypeSys;

            var ARDetailList = db.ARDetail.Where(d => d.ARHeaderID.Equals(ARHeaderID)).ToList();
            if (ARDetailList == null)
                return "Invoice detail was not found.";

            // Only the first defaults row is read; its account IDs decide where each line posts.
            var defaults = db.ApplicationDefault.FirstOrDefault();
            if (defaults == null)
                return "GL Default Accounts are not setup.";

            if (!defaults.PostToGL)
                return "Posted";

            // Freight lines are left out here because their cost posts on its own line below.
            var DistributionTotal = ARDetailList.Where(a => a.ARDetailTypeSys != "Freight").Sum(a => a.UnitCost * a.Quantity);
            // Freight cost gets its own shipping line, while revenue is the header total less tax.
            // Example: a total of 110 with 10 tax gives a revenue of 100.
            var FreightDistributionTotal = ARDetailList.Where(a => a.ARDetailTypeSys == "Freight").Sum(a => a.UnitCost * a.Quantity);
            var RevenueDistributionTotal = ARHeader.TotalAmount - ARHeader.TaxTotal;

            var GLDetailList = new List<GLDetailViewModelWrapper<TKey>>();
            if (DistributionTotal != decimal.Zero)
            {
                var iWrap = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                iWrap.GLDetail.GLAccountID = defaults.InventoryGLAccountID.GetValueOrDefault();
                // An unvoided invoice or a voided credit memo takes the normal sale direction,
                // which credits inventory. The other combinations, including any other header
                // type, take the opposite side. The same test drives every block below.
                if ((ARHeaderTypeSys == "Invoice" && !Void) || (ARHeaderTypeSys == "Credit Memo" && Void))
                    iWrap.Credit = DistributionTotal;
                else
                    iWrap.Debit = DistributionTotal;

                GLDetailList.Add(iWrap);
            }

            // Abs keeps the amount positive on whichever side the type and void flag choose.
            if (RevenueDistributionTotal != decimal.Zero)
            {
                var iWrap = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                iWrap.GLDetail.GLAccountID = defaults.RevenueGLAccountID.GetValueOrDefault();
                if ((ARHeaderTypeSys == "Invoice" && !Void) || (ARHeaderTypeSys == "Credit Memo" && Void))
                    iWrap.Credit = System.Math.Abs(RevenueDistributionTotal);
                else
                    iWrap.Debit = System.Math.Abs(RevenueDistributionTotal);
                GLDetailList.Add(iWrap);
            }

            if (ARHeader.TaxTotal != decimal.Zero)
            {
                var iWrap = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                iWrap.GLDetail.GLAccountID = defaults.SalesTaxPayableGLAccountID.GetValueOrDefault();
                if ((ARHeaderTypeSys == "Invoice" && !Void) || (ARHeaderTypeSys == "Credit Memo" && Void))
                    iWrap.Credit = System.Math.Abs(ARHeader.TaxTotal);
                else
                    iWrap.Debit = System.Math.Abs(ARHeader.TaxTotal);
                GLDetailList.Add(iWrap);
            }

            if (FreightDistributionTotal != decimal.Zero)
            {
                var iWrap = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                iWrap.GLDetail.GLAccountID = defaults.CustomerShippingGLAccountID.GetValueOrDefault();
                if ((ARHeaderTypeSys == "Invoice" && !Void) || (ARHeaderTypeSys == "Credit Memo" && Void))
                    iWrap.Credit = FreightDistributionTotal;
                else
                    iWrap.Debit = FreightDistributionTotal;
                GLDetailList.Add(iWrap);
            }

            // AR takes the full total, on the side opposite revenue and tax. Example of an invoice
            // with total 110, tax 10, cost 60 and freight cost 5: the credits are 60 + 100 + 10 +
            // 5 = 175, and the debits are AR 110 + COGS 65 = 175.
            if (ARHeader.TotalAmount != decimal.Zero)
            {
                var iWrap = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                iWrap.GLDetail.GLAccountID = defaults.ARGLAccountID.GetValueOrDefault();
                if ((ARHeaderTypeSys == "Invoice" && !Void) || (ARHeaderTypeSys == "Credit Memo" && Void))
                    iWrap.Debit = System.Math.Abs(ARHeader.TotalAmount);
                else
                    iWrap.Credit = System.Math.Abs(ARHeader.TotalAmount);
                GLDetailList.Add(iWrap);
            }

            // COGS takes inventory cost plus freight cost, mirroring the two credit lines above.
            if ((DistributionTotal + FreightDistributionTotal) != decimal.Zero)
            {
                var iWrap = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                iWrap.GLDetail.GLAccountID = defaults.COGSGLAccountID.GetValueOrDefault();
                if ((ARHeaderTypeSys == "Invoice" && !Void) || (ARHeaderTypeSys == "Credit Memo" && Void))
                    iWrap.Debit = DistributionTotal + FreightDistributionTotal;
                else
                    iWrap.Credit = DistributionTotal + FreightDistributionTotal;
                GLDetailList.Add(iWrap);
            }
            // The generic "type id" text stays only for header types other than Invoice or Credit
            // Memo.
            var Description = ARHeaderTypeSys + " " + ARHeaderID.ToString();
            if (ARHeaderTypeSys == "Invoice" && !Void)
                Description = "Sales Invoice # " + ARHeaderID.ToString();
            else if ((ARHeaderTypeSys == "Invoice" && Void))
                Description = "Voided Sales Invoice # " + ARHeaderID.ToString();
            else if (ARHeaderTypeSys == "Credit Memo" && !Void)
                Description = "Credit Memo # " + ARHeaderID.ToString();
            else if ((ARHeaderTypeSys == "Credit Memo" && Void))
                Description = "Voided Credit Memo # " + ARHeaderID.ToString();

            // A void posts on VoidDate, or now if none is given; a normal post uses the invoice
            // date, or now when that is null.
            if (Void)
                glPostResult = PostGL(VoidDate ?? DateTime.Now, "ARHeader", ARHeaderID, Description, GLDetailList);
            else
                glPostResult = PostGL(ARHeader.InvoiceDate ?? DateTime.Now, "ARHeader", ARHeaderID, Description, GLDetailList);
            return glPostResult;
        }
    }
}
