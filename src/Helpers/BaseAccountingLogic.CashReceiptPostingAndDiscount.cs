/*
 * Builds the general-ledger lines for a cash receipt and works out early-payment discounts on
 * receivable headers. CashReceiptHeaderGLPost loads the receipt and the single ApplicationDefault
 * row. It then adds one GL line for cash and one for each kind of receipt detail that has a
 * positive total, and passes the list to PostGL. Voiding swaps the debit and credit side of every
 * line. CalculateDiscountAmount uses the header's payment term to cut the open balance by the
 * discount rate while the invoice is still inside the discount days.
 */
using Talrenia.Common.EFCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels.GLHeader;
using System.Linq;
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Talrenia.EmailNote.Helpers;

namespace Talrenia.Accounting.Helpers
{
    public abstract partial class BaseAccountingLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Returns an error message when the receipt or defaults are missing, and "Posted" when GL
        /// posting is off. Otherwise it returns whatever PostGL returns. With Void set, every line
        /// goes to the opposite side, which reverses the original posting.
        /// </summary>
        public virtual string CashReceiptHeaderGLPost(TKey CashReceiptHeaderID, bool Void = false)
        {
            var cashReceiptHeader = db.CashReceiptHeader
                .Where(a => a.IDCashReceiptHeader.Equals(CashReceiptHeaderID))
                .FirstOrDefault();
            if (cashReceiptHeader is null)
            {
                return "Cash receipt was not found.";
            }
            var cashReceiptHeaderType = cashReceiptHeader.CashReceiptHeaderTypeSys;

            var ApplicationDefault = db.ApplicationDefault
                .FirstOrDefault();

            if (ApplicationDefault is null)
            {
                return "GL Default Accounts are not setup.";
            }

            // With posting disabled, no GL lines are written but the caller still gets the same
            // "Posted" text as a success.
            if (!ApplicationDefault.PostToGL)
            {
                return "Posted";
            }

            var GLHeaderDetailItems = new List<GLDetailViewModelWrapper<TKey>>();

            // Record Cash
            var GLDetailItem = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
            // An unset default account becomes default(TKey) instead of raising an error, and the
            // same holds for every account lookup below.
            GLDetailItem.GLDetail.GLAccountID = ApplicationDefault.ARCashGLAccountID.GetValueOrDefault();

            if (Void)
            {
                GLDetailItem.Credit = cashReceiptHeader.Amount;
            }
            else
            {
                GLDetailItem.Debit = cashReceiptHeader.Amount;
            }
            GLHeaderDetailItems.Add(GLDetailItem);

            // Record Accounts Receivable
            var applyToInvoices = db.CashReceiptDetail
                .Where(a => a.CashReceiptHeaderID.Equals(CashReceiptHeaderID) && a.CashReceiptDetailTypeSys == "Sales Invoice")
                .Sum(e => e.Amount + e.Discount);
            // The A/R credit is amount plus discount. Example: paying 100 against an invoice with
            // a 2 discount credits A/R 102, which balances the cash debit of 100 plus the discount
            // debit of 2.
            if (applyToInvoices > 0)
            {
                var GLDetailInvoice = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());

                if (Void)
                {
                    GLDetailInvoice.Debit = applyToInvoices;
                }
                else
                {
                    GLDetailInvoice.Credit = applyToInvoices;
                }
                GLDetailInvoice.GLDetail.GLAccountID = ApplicationDefault.ARGLAccountID.GetValueOrDefault();
                GLHeaderDetailItems.Add(GLDetailInvoice);
            }

            // Record Sales Discounts
            var applyDiscount = db.CashReceiptDetail
                .Where(a => a.CashReceiptHeaderID.Equals(CashReceiptHeaderID) && a.CashReceiptDetailTypeSys == "Sales Invoice")
                .Sum(e => e.Discount);
            // A line is added only when the sum is positive, so a zero or negative total produces
            // no GL line.
            if (applyDiscount > 0)
            {
                var GLDetail = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());

                if (Void)
                {
                    GLDetail.Credit = applyDiscount;
                }
                else
                {
                    GLDetail.Debit = applyDiscount;
                }
                GLDetail.GLDetail.GLAccountID = ApplicationDefault.SalesDiscountGLAccountID.GetValueOrDefault();
                GLHeaderDetailItems.Add(GLDetail);
            }

            // Record Customer Prepayment
            var applyToPrepay = db.CashReceiptDetail
                .Where(a => a.CashReceiptHeaderID.Equals(CashReceiptHeaderID) && a.CashReceiptDetailTypeSys == "On Account")
                .Sum(e => e.Amount);
            // "On Account" money is not tied to any invoice, so it is credited to the customer
            // prepayment account.
            if (applyToPrepay > 0)
            {
                var GLDetail = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                if (Void)
                {
                    GLDetail.Debit = applyToPrepay;
                }
                else
                {
                    GLDetail.Credit = applyToPrepay;
                }
                GLDetail.GLDetail.GLAccountID = ApplicationDefault.CustomerPrepaymentGLAccountID.GetValueOrDefault();
                GLHeaderDetailItems.Add(GLDetail);

            }

            // Mutate A/R Balance for Credit Memo
            var applyToMemo = db.CashReceiptDetail
                .Where(a => a.CashReceiptHeaderID.Equals(CashReceiptHeaderID) && a.CashReceiptDetailTypeSys == "Credit Memo")
                .Sum(e => e.Amount);
            // Credit memo amounts are debited to A/R, the side opposite to invoice applications.
            if (applyToMemo > 0)
            {
                var GLDetail = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());

                if (Void)
                {
                    GLDetail.Credit = applyToMemo;
                }
                else
                {
                    GLDetail.Debit = applyToMemo;
                }
                GLDetail.GLDetail.GLAccountID = ApplicationDefault.ARGLAccountID.GetValueOrDefault();
                GLHeaderDetailItems.Add(GLDetail);
            }

            // A receipt with no date is posted as of the current time. The description adds
            // "Voided" for reversals, followed by the receipt type and ID.
            return this.PostGL(cashReceiptHeader.ReceiptDate ?? DateTime.Now
                , nameof(db.CashReceiptHeader), CashReceiptHeaderID
                , "Cash Receipt " + (Void ? "Voided " : "") + cashReceiptHeaderType + " " + CashReceiptHeaderID.ToString(), GLHeaderDetailItems);
        }

        /// <summary>
        /// First() throws when no payment term matches PaymentTermID. Example: total 1000, applied
        /// 200, prior discount 0, rate 2 and within the discount days gives 800 open, a discount of
        /// 16 and 784 to apply.
        /// </summary>
        public virtual DiscountAmountFields CalculateDiscountAmount(IARHeader<TKey> ARHeader)
        {
            var days = 0.0;
            decimal DiscountAmount = 0;
            var AmountToApply = ARHeader.TotalAmount - ARHeader.AppliedAmount - ARHeader.DiscountAmount;
            var PaymentTerm = db.PaymentTerm
                .Where(a => a.IDPaymentTerm.Equals(ARHeader.PaymentTermID))
                .First();
            // Without an invoice date, days stays 0, so the discount applies whenever DiscountDays
            // is zero or more. The day count is measured from now and can be fractional.
            if (ARHeader.InvoiceDate.HasValue)
                days = (DateTime.Now - ARHeader.InvoiceDate.Value).TotalDays;
            // The discount is computed on the balance left after earlier applications and
            // discounts, not on the invoice total.
            if (days <= PaymentTerm.DiscountDays)
            {
                DiscountAmount = AmountToApply * ((decimal)PaymentTerm.DiscountRate / 100);
                AmountToApply = AmountToApply - DiscountAmount;
            }

            return new DiscountAmountFields { DiscountAmount = DiscountAmount, AmountToApply = AmountToApply };
        }
    }
}
