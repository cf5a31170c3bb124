/*
 * Works out a sales document's subtotal, tax and grand total from its detail lines and freight
 * lines, writes them back to the header, and saves. Sale lines add to the subtotal and Return or
 * Credit lines subtract from it. Lines that are not tax exempt make up the tax base, and freight
 * is added after tax. The nested classes are plain data holders with no logic of their own.
 */
using System;
using System.Linq;
namespace Talrenia.Accounting.Helpers
{
    public abstract partial class BaseAccountingLogic<TKey> where TKey: struct, IEquatable<TKey>  {
        /// <summary>
        /// Calculates a documents total amount and tax total
        /// </summary>
        /// <param name="IDARHeader">Id of ARHeader document to calculate TotalAmount and TaxTotal</param>
        /// <param name="TaxRate">Optional. TaxRate value to use for tax calculation. Use this parameter to calculate before quotation is saved to the database</param>
        public virtual string CalculateSalesInvoiceTotals(TKey IDARHeader, decimal? TaxRate = null)
        {
            decimal DocSubtotal, DocTaxTotal, DocTotal, DocFreight;

            DocSubtotal = 0;
            DocTaxTotal = 0;
            DocTotal = 0;
            DocFreight = 0;

            // If no header matches, the method returns "ERROR" before anything is read or saved.
            var ar = db.ARHeader.FirstOrDefault(a => a.IDARHeader.Equals(IDARHeader));
            if (ar == null) return "ERROR";


            // A rate passed in wins over the stored header rate. When both are null, 0 is used.
            TaxRate = TaxRate ?? ar.TaxRate;
            var docTaxRate = TaxRate ?? 0;
            // Freight items are left out here so they are not counted in the subtotal or taxed.
            // Freight is summed separately from lines whose type is "Freight".
            var queryDTotal = db.ARDetail.Join(db.ItemMaster,
                                               d => d.ItemMasterID,
                                               i => i.IDItemMaster,
                                               (d, i) => new { d, i })
                                               .Where(j => j.d.ARHeaderID.Equals(IDARHeader)
                                                           && j.d.ARDetailTypeSys == "Sale"
                                                           && !j.i.FreightItem )
                                               .Select(j => j.d)
                                               .ToList();

            var queryDReturn = db.ARDetail.Join(db.ItemMaster,
                                                d => d.ItemMasterID,
                                                i => i.IDItemMaster,
                                                (d, i) => new { d, i })
                                           .Where(j => j.d.ARHeaderID.Equals(IDARHeader)
                                                       && (j.d.ARDetailTypeSys == "Return" || j.d.ARDetailTypeSys == "Credit")
                                                       && !j.i.FreightItem)
                                               .Select(j => j.d)
                                           .ToList();

            // All lines already belong to one header, so the grouping gives at most one sum. With
            // no lines, FirstOrDefault gives 0.
            var QueryDetailBase = queryDTotal.GroupBy(s => s.ARHeaderID)
                                .Select(g => g.Sum(a => a.Quantity * a.DiscountedPrice))
                                .FirstOrDefault();

            var QueryDReturnBase = queryDReturn.GroupBy(s => s.ARHeaderID)
                                               .Select(g => g.Sum(a => a.Quantity * a.DiscountedPrice))
                                               .FirstOrDefault();

            var QueryTaxBase = queryDTotal.Where(s => !s.TaxExempt)
                                       .GroupBy(s => s.ARHeaderID)
                                       .Select(g => g.Sum(a => a.Quantity * a.DiscountedPrice))
                                       .FirstOrDefault();

            var QueryTaxReturnBase = queryDReturn.Where(s => !s.TaxExempt)
                                     .GroupBy(s => s.ARHeaderID)
                                     .Select(g => g.Sum(a => a.Quantity * a.DiscountedPrice))
                                     .FirstOrDefault();

            var qFreightTotal = db.ARDetail.Where(s => s.ARHeaderID.Equals(IDARHeader) && s.ARDetailTypeSys == "Freight")
                                     .GroupBy(s => s.ARHeaderID)
                                     .Select(g => g.Sum(a => a.Quantity * a.DiscountedPrice)
                                              )
                                     .FirstOrDefault();

            // Example: Sale 3 × 10 = 30 and Return 1 × 10 = 10 give a subtotal of 20.
            DocSubtotal = QueryDetailBase - QueryDReturnBase;
            // The rate is a percentage rounded to cents. With a taxable base of 20 at rate 8, 20 ×
            // 8 / 100 = 1.6, which gives 1.60. A tax-exempt header always gets 0 tax.
            DocTaxTotal = Math.Round(ar.TaxExempt ? 0.00M : ((QueryTaxBase - QueryTaxReturnBase) * (TaxRate ?? 0.00M)) / 100, 2);
            // Continuing the example, freight of 5 gives 20 + 1.60 + 5 = 26.60.
            DocTotal = DocSubtotal + DocTaxTotal + qFreightTotal;

            if (ar != null)
            {
                ar.TotalAmount = DocTotal;
                ar.TaxTotal = DocTaxTotal;
                // The rate used is stored, so a rate passed in before saving is kept. A tax-exempt
                // header gets 0.
                ar.TaxRate = ar.TaxExempt ? 0.00m : docTaxRate;
                ar.FreightTotal = qFreightTotal;
                db.SaveChanges();
            }

            return "OK";
        }


        /// <summary>
        /// GLAccountID is nullable, so it can stay unset when no account was found.
        /// </summary>
        public class GLAccountNumberValidResult
        {
            public TKey? GLAccountID { get; set; }
            public string Description { get; set; }
            public string GLAccountNumber { get; set; }
            public string NextCheck { get; set; }
            public bool IsValid { get; set; }
            public string Error { get; set; }
        }

        public class PurchaseDiscountFields
        {
            public System.DateTime? DiscountDate { get; set; }
            public decimal DiscountAmount { get; set; }
        }

        public class DiscountAmountFields
        {
            public virtual decimal AmountToApply { get; set; }
            public virtual decimal DiscountAmount { get; set; }
        }
    }
}
