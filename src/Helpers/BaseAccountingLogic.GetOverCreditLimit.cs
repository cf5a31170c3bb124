/*
 * Decides whether a bill-to party is over its credit limit. It first reads the party's credit
 * settings, which mark it inactive or cash-only and give its limit. Unless the party is inactive,
 * it then totals accepted invoices and accepted sales orders for that party. Finally it compares
 * these totals with the limit. All queries run inside Task.Run on the db field that the partial
 * class shares.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Talrenia.Accounting.Helpers
{
    // Kept out of the build: this credit check reads PartyAccounting and StateCode sets and
    // SOHeader.SalesDate of another version of the product. This version's credit check is
    // HasGLCreditLimitExceededAsync in BaseAccountingLogic.AccountLookupAndCreditLimit.cs.
    public abstract partial class BaseAccountingLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        public virtual async Task<bool> GetOverCreditLimit(TKey BillToCompanyID)
        {
            // Task.Run moves the synchronous LINQ queries off the caller's thread, and the caller
            // awaits the result.
            return await Task.Run(() =>
            {
                var Inactive = default(bool);
                var NoTerms = default(bool);
                var CreditLimit = default(decimal);

                // The left join keeps a party that has no state code. When no party matches,
                // FirstOrDefault returns null, which leaves Inactive and NoTerms false and
                // CreditLimit at 0.
                var creditLimitResult = (from p in db.PartyAccounting
                                         join s in db.StateCode on p.StateCodeID equals s.IDStateCode into sc
                                         from s in sc.DefaultIfEmpty()
                                         where p.IDPartyAccounting.Equals(BillToCompanyID)
                                         select new { UseCreditLimit = p.UseCreditLimit, CreditStatusSys = p.CreditStatusSys, CreditLimitAmt = p.CreditLimitAmt, NoTerms = p.PaymentTerms == "Cash in Advance", StateCodeDescription = s.Description }).FirstOrDefault();

                if (creditLimitResult != null)
                {
                    var UseCreditLimit = creditLimitResult.UseCreditLimit;
                    var CreditStatusSys = creditLimitResult.CreditStatusSys;
                    var CreditLimitAmt = creditLimitResult.CreditLimitAmt;
                    NoTerms = creditLimitResult.NoTerms;
                    var StateCodeDescription = creditLimitResult.StateCodeDescription;

                    // A party that uses a credit limit but whose status is anything other than
                    // "Approved" counts as inactive, and the totals query is skipped.
                    if (UseCreditLimit && CreditStatusSys != "Approved")
                        Inactive = true;
                    // A null limit amount leaves CreditLimit at 0.
                    if (CreditLimitAmt.HasValue)
                        CreditLimit = CreditLimitAmt.Value;
                }

                decimal TotalAR = default(decimal);
                decimal TotalOpenSO = default(decimal);
                decimal TotalOpenInvoices = default(decimal);
                if (!Inactive)
                {
                    // The where conditions on ar and so drop every row in which either left join
                    // found nothing, so a row survives only when it pairs an accepted invoice with
                    // an accepted sales order.
                    var companyResult = (from p in db.PartyAccounting
                                         join ar in db.ARHeader on p.IDPartyAccounting equals ar.BillToCompanyID into ars
                                         from ar in ars.DefaultIfEmpty()
                                         join so in db.SOHeader.Where(s => s.SOHeaderTypeSys == "Sales Order").OrderBy(s => s.SalesDate) on p.IDPartyAccounting equals so.BillToCompanyID into sos
                                         from so in sos.DefaultIfEmpty()
                                         where p.IDPartyAccounting.Equals(BillToCompanyID) &&
                                             (ar.ARHeaderStatusSys == "Accepted" && ar.ARHeaderTypeSys == "Invoice")
                                             &&
                                             (so.SOHeaderStatusSys == "Accepted")
                                         select new { TotalAr = ar.TotalAmount, SalesOrderID = (TKey?)so.IDSOHeader, so.TotalAmount, ARHeaderTypeSys = ar.ARHeaderTypeSys }).ToList();

                    if (companyResult.Any())
                    {
                        // Only rows that carry a sales order ID add their order's TotalAmount to
                        // the total.
                        TotalOpenSO = companyResult.Where(s => s.SalesOrderID != null).Sum(s => s.TotalAmount);
                        TotalOpenInvoices = companyResult.Where(a => a.ARHeaderTypeSys == "Invoice").Sum(r => r.TotalAr);
                        TotalAR = TotalOpenSO + TotalOpenInvoices;
                    }
                }

                // Because && binds tighter than ||, the result is (Inactive and X > CreditLimit)
                // or (NoTerms and X > CreditLimit), where X = TotalAR + TotalOpenInvoices.
                // Example: with NoTerms set, invoices of 300 and orders of 200, TotalAR is 500 and
                // X is 800, so a limit of 700 returns true.
                return Inactive == true &&
                        (TotalAR + TotalOpenInvoices) > CreditLimit ||
                        (NoTerms && (TotalAR + TotalOpenInvoices) > CreditLimit);
            });
        }
    }
}
