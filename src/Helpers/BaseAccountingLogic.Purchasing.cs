/*
 * Purchasing helpers on the shared accounting class, each working through the same db context.
 * They compute a payee's current-year net purchases from AP headers, derive a discount date and
 * amount from a payment term, void a cash payment and undo its applications against AP headers,
 * and rebuild a purchase order's totals from its detail lines. The void and the PO recalculation
 * call SaveChanges themselves, while the other two only read.
 */
using Talrenia.Accounting.Data;
using Talrenia.Common.Models;
using System;
using System.Linq;
using Talrenia.Accounting.ViewModels.POHeader;

namespace Talrenia.Accounting.Helpers
{
    /// <summary>
    /// Class containing the global instructions for the Accounting Logic.
    /// </summary>
    public abstract partial class BaseAccountingLogic<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Nets this calendar year's accepted or complete payables for the payee against its debit
        /// memos, with the year taken from the server clock.
        /// </summary>
        public virtual decimal GetYTDPurchases(TKey CompanyID)
        {
            DateTime FirstOfYear = new DateTime(DateTime.Now.Year, 1, 1);
            DateTime LastOfYear = new DateTime(DateTime.Now.Year, 12, 31);

            // Calculate YTD purchases
            decimal YTDBilled = db.APHeader.Where(a => a.PayToCompanyID.Equals(CompanyID)
                                && a.APHeaderTypeSys == "Payable"
                                && (a.APHeaderStatusSys == "Accepted" || a.APHeaderStatusSys == "Complete")
                                && a.InvoiceDate >= FirstOfYear
                                && a.InvoiceDate <= LastOfYear)
                            .Sum(a => a.InvoiceAmount);

            // Debit memos are totalled separately and subtracted. For example, 1000 billed and 150
            // in memos returns 850.
            decimal YTDDebitMemos = db.APHeader.Where(a => a.PayToCompanyID.Equals(CompanyID)
                                && a.APHeaderTypeSys == "Debit Memo"
                                && (a.APHeaderStatusSys == "Accepted" || a.APHeaderStatusSys == "Complete")
                                && a.InvoiceDate >= FirstOfYear
                                && a.InvoiceDate <= LastOfYear)
                            .Sum(a => a.InvoiceAmount);

            // CALCULATE YTD PURCHASE TOTAL
            return YTDBilled - YTDDebitMemos;
        }

        /// <summary>
        /// Calculates Discount Date and adjacent amount
        /// </summary>
        /// <param name="PaymentTermID">Payment Term Record ID</param>
        /// <param name="BasisDate">Original date to start counting</param>
        /// <param name="DiscountableAmount">Base to calculate the discount amount</param>
        public virtual PurchaseDiscountFields GetPurchaseDiscount(TKey PaymentTermID, DateTime BasisDate, decimal DiscountableAmount)
        {
            var r = new PurchaseDiscountFields
            {
                DiscountDate = null,
                DiscountAmount = 0
            };

            // First throws when no payment term has this ID, so callers must pass an existing
            // term.
            var pmtTerm = db.PaymentTerm.First(a => a.IDPaymentTerm.Equals(PaymentTermID));

            // The discount date is the basis date plus the term's discount days. For example, 10
            // days from March 1 gives March 11.
            r.DiscountDate = BasisDate.AddDays(pmtTerm.DiscountDays);
            // DiscountRate is a percentage. For example, 2 on 1234.56 gives 24.6912, rounded to
            // 24.69. Math.Round defaults to banker's rounding, so 0.125 becomes 0.12.
            r.DiscountAmount = Math.Round(DiscountableAmount * ((decimal)pmtTerm.DiscountRate / 100), 2);

            return r;
        }

        /// <summary>
        /// Voids a cash payment given its ID.
        /// </summary>
        /// <param name="IDCashPaymentHeader">Header Id for the Cash Payment to be voided.</param>
        public virtual bool VoidCashPayment(TKey IDCashPaymentHeader, DateTime VoidDate)
        {
            var r = db.CashPaymentHeader.Find(IDCashPaymentHeader);

            // Only Open or Cleared payments can be voided. A missing or other-status payment
            // returns false and changes nothing.
            if (r != null && (r.CashPaymentHeaderStatusSys == "Open" || r.CashPaymentHeaderStatusSys == "Cleared"))
            {
                r.CashPaymentHeaderStatusSys = "Void";
                // The void posting gets the header ID and void date before the detail lines are
                // reversed.
                PostCashPaymentHeaderVoid(IDCashPaymentHeader, VoidDate);
                var cpdList = db.CashPaymentDetail.Where(cpd => cpd.CashPaymentHeaderID.Equals(IDCashPaymentHeader)).ToList();
                foreach (var d in cpdList)
                {
                    // Only lines applied to AP documents are reversed, and other detail types are
                    // left alone.
                    if (d.CashPaymentDetailTypeSys == "Accounts Payable" || d.CashPaymentDetailTypeSys == "Debit Memo")
                    {
                        var ap = db.APHeader.Find(d.RecordID);
                        if (ap != null)
                        {
                            if (ap.APHeaderStatusSys == "Complete")
                            {
                                // A fully applied AP document goes back to Accepted so it counts
                                // as outstanding again.
                                ap.APHeaderStatusSys = "Accepted";
                            }
                            // The applied amount drops by exactly what this payment had applied to
                            // the document.
                            ap.AppliedAmount -= d.Amount;
                        }
                    }
                }

                // One save commits the Void status and every AP adjustment together.
                db.SaveChanges();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Recalculates PO Totals based on their corresponding PO Details
        /// </summary>
        /// <param name="POHeaderID">Record Id for the Purchase Order being recalculated</param>
        public virtual string CalculatePurchaseOrderTotals(TKey POHeaderID, decimal? TaxRate = null, bool? TaxExempt = null)
        {
            // Returns "ERROR" when the PO does not exist and "OK" after saving, so callers check
            // the string.
            var r = db.POHeader.Find(POHeaderID);

            if (r == null)
            {
                return "ERROR";
            }
            else
            {
                decimal subtotal = 0;
                decimal tax = 0;
                decimal finalTotal = 0;
                decimal freight = 0;

                // Null arguments fall back to the PO's stored tax rate and exemption, so callers
                // can override either one or neither.
                if (TaxRate == null)
                {
                    TaxRate = r.TaxRate;
                }

                if (TaxExempt == null)
                {
                    TaxExempt = r.TaxExempt;
                }

                var details = db.PODetail.Where(a => a.POHeaderID.Equals(r.IDPOHeader)).ToList();

                decimal dcmline = 0.00M;

                if (details.Where(a => a.PODetailTypeSys == "Purchase").Any())
                {
                    dcmline = details.Where(a => a.PODetailTypeSys == "Purchase").Sum(a => a.Quantity * a.Cost);
                }

                decimal dcmcreditline = 0.00M;
                if (details.Where(a => a.PODetailTypeSys == "Return" || a.PODetailTypeSys == "Credit").Any())
                {
                    // Return and Credit lines are totalled as positive amounts and subtracted from
                    // purchases below.
                    dcmcreditline = details.Where(a => a.PODetailTypeSys == "Return" || a.PODetailTypeSys == "Credit").Sum(a => a.Quantity * a.Cost);
                }

                decimal dcmTaxableLine = 0.00M;
                // Only non-exempt lines feed the tax base, with taxable credits offsetting taxable
                // purchases.
                if (details.Where(a => a.PODetailTypeSys == "Purchase" && !a.TaxExempt).Any())
                {
                    dcmTaxableLine = details.Where(a => a.PODetailTypeSys == "Purchase" && !a.TaxExempt).Sum(a => a.Quantity * a.Cost);
                }

                decimal dcmTaxableCreditLine = 0.00M;
                if (details.Where(a => (a.PODetailTypeSys == "Return" || a.PODetailTypeSys == "Credit") && !a.TaxExempt).Any())
                {
                    dcmTaxableCreditLine = details.Where(a => (a.PODetailTypeSys == "Return" || a.PODetailTypeSys == "Credit") && !a.TaxExempt).Sum(a => a.Quantity * a.Cost);
                }

                if (details.Where(a => a.PODetailTypeSys == "Freight").Any())
                {
                    freight = details.Where(a => a.PODetailTypeSys == "Freight").Sum(a => a.Quantity * a.Cost);
                    // For a Purchase Return PO the freight is negated, so it reduces the total.
                    freight = r.POHeaderTypeSys == "Purchase Return" ? freight * decimal.MinusOne : freight;
                }

                subtotal = dcmline - dcmcreditline;
                // TaxRate is a percentage and the result is not rounded. For example, 500 taxable
                // less 100 taxable credit at 8 gives 32. A tax-exempt PO gets 0.
                tax = (TaxExempt == false ? (dcmTaxableLine - dcmTaxableCreditLine) : 0) * (TaxRate ?? 0) / 100;

                // For example, 600 purchased less 100 credited, plus 32 tax and 20 freight, gives
                // 552.
                finalTotal = subtotal + tax + freight;

                if (r != null)
                {
                    // Only the total, tax and freight are stored on the header, and the subtotal
                    // is not kept.
                    r.TotalAmount = finalTotal;
                    r.TaxTotal = tax;
                    r.FreightTotal = freight;
                    db.SaveChanges();
                }

                return "OK";
            }
        }
    }
}
