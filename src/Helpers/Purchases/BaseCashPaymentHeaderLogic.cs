/*
 * Builds, loads, validates, saves, voids and posts accounts-payable cash payments through one
 * accounting database context. Payment view models are mapped to and from stored headers by
 * reflection copy. A new payment is prefilled from the application's default cash account: its
 * number, next check number and description. Posting inserts the header, bumps the account's next
 * check number, records approvals, raises invoice applied and discount totals, writes detail lines
 * and passes GL lines to the shared accounting logic inside one transaction. The two validators
 * only collect errors and save nothing.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels.APApproval;
using Talrenia.Accounting.ViewModels.CashPaymentHeader;
using Talrenia.Accounting.ViewModels.GLHeader;
using Talrenia.Common.EFCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;
using Talrenia.Common.Validation;

namespace Talrenia.Accounting.Helpers.Purchases
{
    /// <summary>
    /// The key type is a struct with equality, so "no value" is tested throughout by comparing a
    /// key with default(TKey), such as 0 for an int key.
    /// </summary>
    public abstract class BaseCashPaymentHeaderLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// All queries and saves in this class go through this one context, so the entities tracked
        /// in one step are the ones written by later SaveChanges calls.
        /// </summary>
        readonly IAccountingDbContext<TKey> db;
        /// <summary>
        /// Shared accounting logic that VoidCashPaymentHeader and PostPayment call to void a
        /// payment and to post its GL lines.
        /// </summary>
        public readonly BaseAccountingLogic<TKey> BaseAccountingLogic;
        public BaseCashPaymentHeaderLogic(IAccountingDbContext<TKey> db, BaseAccountingLogic<TKey> baseAccountingLogic)
        {
            this.db = db;
            this.BaseAccountingLogic = baseAccountingLogic;
        }
        /// <summary>
        /// Returns a prefilled, unsaved view model; nothing is added to the context.
        /// </summary>
        public virtual async Task<CashPaymentHeaderViewModel> NewCashPaymentHeader<CashPaymentHeaderViewModel>() where CashPaymentHeaderViewModel : class, ICashPaymentHeaderViewModel<TKey>, new()
        {
            var cashPayment = new CashPaymentHeaderViewModel();
            // With no default cash account configured, the ID falls back to default(TKey), and the
            // lookup below then finds no account, which leaves the account number empty.
            cashPayment.GLAccountID = (await db.ApplicationDefault.Select(a => a.APCashGLAccountID).FirstOrDefaultAsync()).GetValueOrDefault();
            var account = db.GLAccount.FirstOrDefault(a => a.IDGLAccount.Equals(cashPayment.GLAccountID));
            // Segment2 is only looked at when Segment1 is present. Example: "1000", "01", "A"
            // gives "1000-01-A"; "1000" with Segment1 null gives "1000" even if Segment2 is set.
            if (account != null) cashPayment.GLAccountNumber = account.AccountNumber + (account.Segment1 == null ? "" : "-" + account.Segment1 + (account.Segment2 == null ? "" : "-" + account.Segment2));
            cashPayment.PaymentDate = DateTime.Now;
            // The payment type is found by the description "Check"; if no such row exists the type
            // stays null and the validators will report it.
            cashPayment.CashPaymentHeaderTypeSys = await db.SysCashPaymentHeaderType.Where(a => a.Description == "Check").Select(a => a.SysValue).FirstOrDefaultAsync();
            // The reference starts as the next check number on file for the chosen account,
            // converted to text.
            cashPayment.Reference = (db.GLChecking.Where(a => a.GLAccountID.Equals(cashPayment.GLAccountID)).Select(a => a.NextCheck).FirstOrDefault()).ToString();
            cashPayment.Description = await db.GLAccount.Where(a => a.IDGLAccount.Equals(cashPayment.GLAccountID)).Select(a => a.Description).FirstOrDefaultAsync();
            // Open is one of the two stored statuses that VoidCashPaymentHeader accepts.
            cashPayment.CashPaymentHeaderStatusSys = "Open";
            cashPayment.IsValid = false;
            return cashPayment;
        }
        /// <summary>
        /// Returns null when no header has this id. Otherwise the stored header is copied onto a
        /// new view model by matching properties, and display fields are filled in. The company and
        /// account lookups use FirstAsync, which throws if either row is missing.
        /// </summary>
        public virtual async Task<CashPaymentHeaderViewModel> GetCashPaymentHeader<CashPaymentHeaderViewModel>(TKey id) where CashPaymentHeaderViewModel : class, ICashPaymentHeaderViewModel<TKey>, new()
        {
            var cashPaymentHeader = await db.CashPaymentHeader.FindAsync(id);
            if (cashPaymentHeader != null)
            {
                var vm = new CashPaymentHeaderViewModel();
                Reflection.ReflectionCopy(cashPaymentHeader, vm);
                var company = await db.Company.Where(a => a.IDCompany.Equals(cashPaymentHeader.CompanyID)).FirstAsync();
                var account = await db.GLAccount.Where(a => a.IDGLAccount.Equals(vm.GLAccountID)).FirstAsync();
                vm.GLAccountNumber = account.AccountNumber + (account.Segment1 == null ? "" : "-" + account.Segment1 + (account.Segment2 == null ? "" : "-" + account.Segment2));
                vm.CompanyName = company.CompanyName;
                vm.CompanyNumber = company.CompanyNumber;
                // The pay-to address comes from the company record, overwriting whatever the copy
                // put in these fields.
                vm.PayToAddress1 = company.Address1;
                vm.PayToAddress2 = company.Address2;
                vm.PayToCity = company.City;
                vm.PayToState = company.State;
                vm.PayToZipCode = company.ZipCode;
                // Marks the view model as loaded from a stored header rather than built by
                // NewCashPaymentHeader.
                vm.IsEdit = true;
                vm.Description = await db.GLAccount.Where(a => a.IDGLAccount.Equals(vm.GLAccountID)).Select(a => a.Description).FirstOrDefaultAsync();
                return vm;
            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// Lighter checks for editing a header: every failed rule adds an error to the returned
        /// tracker and nothing throws. An amount of exactly zero is rejected, but a negative amount
        /// passes.
        /// </summary>
        public virtual ModelStateTracker ValidateCashPaymentHeader<CashPaymentHeaderViewModel>(CashPaymentHeaderViewModel cashPaymentHeader) where CashPaymentHeaderViewModel : class, ICashPaymentHeaderViewModel<TKey>, new()
        {
            var tracker = new ModelStateTracker();
            if (cashPaymentHeader.Amount == 0)
            {
                tracker.AddModelError(nameof(cashPaymentHeader.Amount), "Please enter an Amount");
            }
            var glAccountId = cashPaymentHeader.GLAccountID;
            var noAccount = glAccountId.Equals(default(TKey));
            if (noAccount)
            {
                tracker.AddModelError(nameof(cashPaymentHeader.GLAccountNumber), "Please enter an Account");
            }
            if (string.IsNullOrWhiteSpace(cashPaymentHeader.CashPaymentHeaderTypeSys))
            {
                tracker.AddModelError(nameof(cashPaymentHeader.CashPaymentHeaderTypeSys), "Please enter a Payment Type");
            }
            if (string.IsNullOrWhiteSpace(cashPaymentHeader.CompanyName))
            {
                tracker.AddModelError(nameof(cashPaymentHeader.CompanyName), "Please enter a Company");
            }
            // A reference is required here only for Direct Deposit; a check without one gets its
            // number filled in by SaveCashPaymentHeader.
            if (string.IsNullOrWhiteSpace(cashPaymentHeader.Reference) && cashPaymentHeader.CashPaymentHeaderTypeSys == "Direct Deposit")
            {
                tracker.AddModelError(nameof(cashPaymentHeader.Reference), "Please enter a Reference");
            }
            return tracker;
        }
        /// <summary>
        /// Updates an existing header and upserts its approval rows; it does not create headers.
        /// FirstAsync throws when the id is not stored. The tracked header entity is returned.
        /// </summary>
        public virtual async Task<ICashPaymentHeader<TKey>> SaveCashPaymentHeader<CashPaymentHeaderViewModel, APApprovalViewModel>(CashPaymentHeaderViewModel cashPaymentHeader, IList<APApprovalViewModel> gridAPApproval)
            where CashPaymentHeaderViewModel : class, ICashPaymentHeaderViewModel<TKey>, new()
            where APApprovalViewModel : IAPApproval<TKey>
        {
            // A check without a number takes the account's current NextCheck; a check that has
            // one, such as a posted payment, keeps it. With no GLChecking row the value is the
            // default for its type.
            if (cashPaymentHeader.CashPaymentHeaderTypeSys == "Check" && string.IsNullOrWhiteSpace(cashPaymentHeader.Reference))
            {
                var nextCheck = await db.GLChecking.Where(a => a.GLAccountID.Equals(cashPaymentHeader.GLAccountID)).Select(a => a.NextCheck).FirstOrDefaultAsync();
                cashPaymentHeader.Reference = nextCheck.ToString();
            }
            // This lookup comes after the check number is filled in, so the copy below stores the
            // filled reference.
            var model = await db.CashPaymentHeader.Where(a => a.IDCashPaymentHeader.Equals(cashPaymentHeader.IDCashPaymentHeader)).FirstAsync();
            Reflection.ReflectionCopy(cashPaymentHeader, model);
            await db.SaveChangesAsync();
            if (gridAPApproval != null)
            {
                foreach (var item in gridAPApproval)
                {
                    // Find looks at entities already tracked by the context before querying. An id
                    // with no row, such as default(TKey), leads to a new approval.
                    var apApproval = db.APApproval.Find(item.IDAPApproval);
                    IAPApproval<TKey> apApprovaldb;
                    if (apApproval == null)
                    {
                        // A new approval is linked to this header and its account. Only new rows
                        // get APHeaderID, so an existing approval keeps its invoice and payment
                        // links.
                        apApprovaldb = db.APApproval.New();
                        apApprovaldb.ApprovedAmount = item.ApprovedAmount;
                        apApprovaldb.APHeaderID = item.APHeaderID;
                        apApprovaldb.DiscountAmount = item.DiscountAmount;
                        apApprovaldb.CashPaymentHeaderID = model.IDCashPaymentHeader;
                        apApprovaldb.DueDate = item.DueDate;
                        apApprovaldb.GLAccountID = model.GLAccountID;
                        //grid was clearing out InvoiceNumber when it would refresh the values in the grid
                        apApprovaldb.InvoiceNumber = item.InvoiceNumber;
                        db.APApproval.Add(apApprovaldb);
                    }
                    else
                    {
                        apApproval.ApprovedAmount = item.ApprovedAmount;
                        apApproval.DueDate = item.DueDate;
                        apApproval.DiscountAmount = item.DiscountAmount;
                        apApproval.GLAccountID = model.GLAccountID;
                        //grid was clearing out InvoiceNumber when it would refresh the values in the grid
                        apApproval.InvoiceNumber = item.InvoiceNumber;
                    }
                    // Each grid row is saved as it is handled, so rows handled before a failing
                    // one stay saved.
                    await db.SaveChangesAsync();
                }
            }
            return model;
        }
        /// <summary>
        /// VoidDate is checked before any query, and a missing date throws
        /// ModelValidationException. Otherwise the result is the shared void call's return value,
        /// or false when the status is not voidable.
        /// </summary>
        public virtual async Task<bool> VoidCashPaymentHeader(ICashPaymentHeaderViewModel<TKey> CashPaymentHeaderVM)
        {
            bool ret = false;
            if (!CashPaymentHeaderVM.VoidDate.HasValue) throw new ModelValidationException(nameof(CashPaymentHeaderVM.VoidDate), "Void Date is required.");
            var model = await db.CashPaymentHeader.Where(a => a.IDCashPaymentHeader.Equals(CashPaymentHeaderVM.IDCashPaymentHeader)).FirstAsync();
            // Only payments stored as Open or Cleared are passed on to be voided, with the view
            // model copied onto the tracked entity first; any other status returns false and
            // copies nothing. No save is made here.
            if (model != null && (model.CashPaymentHeaderStatusSys == "Open" || model.CashPaymentHeaderStatusSys == "Cleared"))
            {
                Reflection.ReflectionCopy(CashPaymentHeaderVM, model);
                ret = BaseAccountingLogic.VoidCashPayment(CashPaymentHeaderVM.IDCashPaymentHeader, CashPaymentHeaderVM.VoidDate.Value);
            }
            return ret;
        }
        /// <summary>
        /// Inserts a new header from the view model rather than updating one. The result is status
        /// OK with the new header id, or ERROR with the GL posting message.
        /// </summary>
        public virtual async Task<StatusResult<TKey?>> PostPayment<CashPaymentHeaderViewModel>(CashPaymentHeaderViewModel HeaderVM, IList<IAPApprovalViewModel<TKey>> gridAPApproval, IList<IGLDetailViewModel<TKey>> winGridGLPost)
            where CashPaymentHeaderViewModel : class, ICashPaymentHeaderViewModel<TKey>, new()
        {
            // Every save below joins this transaction, which is committed only when the GL posting
            // succeeds.
            using var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled);
            var model = db.CashPaymentHeader.New();
            Reflection.ReflectionCopy(HeaderVM, model);
            db.CashPaymentHeader.Add(model);
            if (model.CashPaymentHeaderTypeSys == "Check")
            {
                var glChecking = await db.GLChecking.Where(a => a.GLAccountID.Equals(model.GLAccountID)).FirstOrDefaultAsync();
                int check;
                // Example: reference "1050" sets NextCheck to 1051. A reference that is not a
                // whole number, or an account with no checking row, leaves NextCheck as it was.
                if (glChecking != null && int.TryParse(model.Reference, out check)) glChecking.NextCheck = check + 1; //increments NextCheck
            }
            // This save gives the header its key, which the approvals and detail lines below link
            // to.
            db.SaveChanges();
            if (gridAPApproval != null)
            {
                // Only rows ticked for payment are applied; unticked rows are neither linked nor
                // counted.
                foreach (var item in gridAPApproval.Where(a => a.Pay == true))
                {
                    var apApproval = await db.APApproval.FindAsync(item.IDAPApproval);
                    IAPApproval<TKey> apApproveDB;
                    if (apApproval == null)
                    {
                        apApproveDB = db.APApproval.New();
                        apApproveDB.ApprovedAmount = item.ApprovedAmount;
                        apApproveDB.APHeaderID = item.APHeaderID;
                        apApproveDB.DiscountAmount = item.DiscountAmount;
                        apApproveDB.GLAccountID = model.GLAccountID;
                        apApproveDB.CashPaymentHeaderID = model.IDCashPaymentHeader;
                        apApproveDB.DueDate = item.DueDate;
                        db.APApproval.Add(apApproveDB);
                    }
                    else
                    {
                        apApproval.ApprovedAmount = item.ApprovedAmount;
                        apApproval.DueDate = item.DueDate;
                        apApproval.GLAccountID = model.GLAccountID;
                        apApproval.DiscountAmount = item.DiscountAmount;
                        // Unlike SaveCashPaymentHeader, an existing approval is moved onto this
                        // payment here.
                        apApproval.CashPaymentHeaderID = model.IDCashPaymentHeader;
                    }
                    var APHeader = db.APHeader.Find(item.APHeaderID);
                    if (APHeader != null)
                    {
                        // Example: invoice 500 with 200 already applied and no discount; paying
                        // 280 with a 20 discount gives 480 applied + 20 discount = 500, which
                        // reaches 500, so the invoice becomes Complete.
                        APHeader.AppliedAmount += item.Amount;
                        APHeader.DiscountAmount += item.DiscountAmount;
                        //updates APHeaderStatusSys to complete if Paid amount is greater or equal to invoice amount
                        if ((APHeader.AppliedAmount + APHeader.DiscountAmount) >= APHeader.InvoiceAmount)
                        {
                            APHeader.APHeaderStatusSys = "Complete";
                        }
                    }
                    var cashPaymentDetail = db.CashPaymentDetail.New();
                    // The detail points at the paid invoice, or at default(TKey) when the row
                    // carries no invoice id.
                    cashPaymentDetail.RecordID = item.APHeaderID.GetValueOrDefault();
                    cashPaymentDetail.CashPaymentHeaderID = model.IDCashPaymentHeader;
                    cashPaymentDetail.Amount = item.Amount;
                    // "Payable" is renamed to "Accounts Payable", while the other two types pass
                    // through unchanged; any other type leaves the detail type unset.
                    if (item.Type == "Payable")
                    {
                        cashPaymentDetail.CashPaymentDetailTypeSys = "Accounts Payable";
                    }
                    else if (item.Type == "Debit Memo")
                    {
                        cashPaymentDetail.CashPaymentDetailTypeSys = "Debit Memo";
                    }
                    else if (item.Type == "Purchase Prepay")
                    {
                        cashPaymentDetail.CashPaymentDetailTypeSys = "Purchase Prepay";
                    }
                    db.CashPaymentDetail.Add(cashPaymentDetail);
                    await db.SaveChangesAsync();
                }
                // Money left over after the selected invoices becomes a prepay line. Example:
                // payment 1000, selected paid amounts 600 and 300, prepay 100. If the selected
                // amounts reach or pass the payment, no line is built.
                decimal prepay = HeaderVM.Amount - gridAPApproval.Where(a => a.Pay == true).Sum(a => a.Amount);
                if (prepay > 0)
                {
                    // The save that follows stores this detail with the others.
                    var PurchasePrepay = db.CashPaymentDetail.New();
                    PurchasePrepay.CashPaymentHeaderID = model.IDCashPaymentHeader;
                    PurchasePrepay.Amount = prepay;
                    // A prepay line is tied to no invoice, so its record id is the empty key.
                    PurchasePrepay.RecordID = default(TKey);
                    PurchasePrepay.CashPaymentDetailTypeSys = "Purchase Prepay";
                    db.CashPaymentDetail.Add(PurchasePrepay);
                }
            }
            // GL posting runs on its own and only reports a result string, so the header,
            // approvals, details and check-number bump must already be saved. On any result other
            // than "Posted" the transaction is not committed, so all of them are rolled back; the
            // header and the approvals linked to it are also removed from this context.
            db.SaveChanges(); //before posting, we must have a valid parent PK so we can create the detail lines
            // winGridGLPost is enumerated directly, so a null list throws here, inside the
            // uncommitted transaction.
            var GLDetails = winGridGLPost.Select(a => new GLDetailViewModelWrapper<TKey>(a)).ToList();
            // The entry is stamped with the current time, the source name "CashPaymentHeader", the
            // header id and a description such as "Cash Payment 42".
            var glResult = BaseAccountingLogic.PostGL(DateTime.Now, "CashPaymentHeader", model.IDCashPaymentHeader, $"Cash Payment {model.IDCashPaymentHeader}", GLDetails);
            if (glResult == "Posted")
            {
                scope.Complete();
                return new StatusResult<TKey?>() { status = "OK", data = model.IDCashPaymentHeader };
            }
            else
            {
                //undo stuff
                var approvals = db.APApproval.Where(a => a.CashPaymentHeaderID.Equals(model.IDCashPaymentHeader));
                db.APApproval.RemoveRange(approvals);
                db.CashPaymentHeader.Remove(model);
                await db.SaveChangesAsync();
                return new StatusResult<TKey?>() { status = "ERROR", message = glResult };
            }

        }
        /// <summary>
        /// Stricter checks for a payment that applies to invoices. An amount of zero is allowed
        /// only for "Apply Credits", and a payment date is required. A check number must be given,
        /// be a whole number and be unused on the same account. At least one row must be ticked,
        /// and the ticked total must be neither negative nor above the payment amount. Only the
        /// duplicate-check rule queries the database.
        /// </summary>
        public ModelStateTracker ValidateModel<APApprovalViewModel>(ICashPaymentHeaderViewModel<TKey> cashPaymentHeader, IList<APApprovalViewModel> gridAPApproval)
            where APApprovalViewModel : IAPApprovalViewModel<TKey>
        {
            var tracker = new ModelStateTracker();
            if (cashPaymentHeader.Amount == 0 && cashPaymentHeader.CashPaymentHeaderTypeSys != "Apply Credits")
            {
                tracker.AddModelError(nameof(cashPaymentHeader.Amount), "Please enter an Amount");
            }
            var glAccountId = cashPaymentHeader.GLAccountID;
            var noAccount = glAccountId.Equals(default(TKey));
            if (noAccount)
            {
                tracker.AddModelError(nameof(cashPaymentHeader.GLAccountNumber), "Please enter an Account");
            }
            if (string.IsNullOrWhiteSpace(cashPaymentHeader.CashPaymentHeaderTypeSys))
            {
                tracker.AddModelError(nameof(cashPaymentHeader.CashPaymentHeaderTypeSys), "Please enter a Payment Type");
            }
            if (string.IsNullOrWhiteSpace(cashPaymentHeader.CompanyName))
            {
                tracker.AddModelError(nameof(cashPaymentHeader.CompanyName), "Please enter a Company");
            }
            if (!cashPaymentHeader.PaymentDate.HasValue)
            {
                tracker.AddModelError(nameof(cashPaymentHeader.PaymentDate), "Please enter a Payment Date");
            }
            // An empty check number trips both this rule and the numeric rule below, so two
            // Reference errors are added.
            if (cashPaymentHeader.CashPaymentHeaderTypeSys == "Check" && string.IsNullOrWhiteSpace(cashPaymentHeader.Reference))
            {
                tracker.AddModelError(nameof(cashPaymentHeader.Reference), "Please enter a Check #");
            }
            int check;
            if (cashPaymentHeader.CashPaymentHeaderTypeSys == "Check" && !int.TryParse(cashPaymentHeader.Reference, out check))
            {
                tracker.AddModelError(nameof(cashPaymentHeader.Reference), "Check # must be a number");
            }
            // Any stored header with the same reference text on the same GL account counts as a
            // duplicate. The same number on another account is allowed.
            if (cashPaymentHeader.CashPaymentHeaderTypeSys == "Check" && db.CashPaymentHeader.Any(a => a.Reference == cashPaymentHeader.Reference && a.GLAccountID.Equals(cashPaymentHeader.GLAccountID)))
            {
                tracker.AddModelError(nameof(cashPaymentHeader.Reference), "Check # cannot be the same as a check used on a previous payment");
            }
            if (gridAPApproval == null || !gridAPApproval.Any(a => a.Pay))
                tracker.AddModelError(nameof(gridAPApproval), "You must select an invoice to be paid.");
            // With a null grid the null-conditional sum is null and the comparison is false, so
            // only the selection rule above reports the missing grid.
            if (gridAPApproval?.Where(a => a.Pay == true)?.Sum(a => a.Amount) < 0)
                tracker.AddModelError(nameof(gridAPApproval), "The total amount you are paying cannot be negative.");
            // Example: payment 900 with ticked amounts 600 and 400 sums to 1000, which exceeds
            // 900, so an error is added. A null grid adds this error as well.
            if (gridAPApproval == null ||
                cashPaymentHeader.Amount < gridAPApproval.Where(g => g.Pay == true).Sum(g => g.Amount)) tracker.AddModelError(nameof(cashPaymentHeader.Amount), "Your sum of invoice payments must be less than or equal to the total payment amount.");
            return tracker;
        }
    }
}
