/*
 * Creates, reads, updates and deletes bank reconciliation records for a general ledger account
 * through an injected accounting database context. Adding a reconciliation first saves the header.
 * It then links the cleared deposit and payment rows from the grid to the header's key and saves
 * again. Reading copies entity properties onto a view model by reflection and adds a formatted
 * account number and description taken from the GL account. Update and delete look the record up
 * by key and return null or "NOTFOUND" when it is absent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels;
using Talrenia.Common.Helpers;
using Microsoft.EntityFrameworkCore;
using static Talrenia.Common.Helpers.Reflection;

namespace Talrenia.Accounting.Helpers.GL
{
    public abstract class BaseGLBankReconcileLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        private readonly IAccountingDbContext<TKey> db;
        public readonly BaseAccountingLogic<TKey> BaseAccountingLogic;
        public BaseGLBankReconcileLogic(IAccountingDbContext<TKey> db, BaseAccountingLogic<TKey> baseAccountingLogic)
        {
            this.db = db;
            this.BaseAccountingLogic = baseAccountingLogic;
        }

        public virtual GLBankReconcileViewModel NewGLBankReconcile<GLBankReconcileViewModel>() where GLBankReconcileViewModel : class, IGLBankReconcileViewModel<TKey>, new()
        {
            GLBankReconcileViewModel vm = new GLBankReconcileViewModel();
            return vm;
        }

        public virtual async Task<TKey?> AddGLBankReconcile(IGLBankReconcileViewModel<TKey> vm, List<IGLBankReconcileGridViewModel<TKey>> gridGLBankReconcileGridCreate)
        {
            var glBankReconcile = db.GLBankReconcile.New();
            ReflectionCopy(vm, glBankReconcile);
            // Set after the reflection copy, so the ending balance overrides any ClosedAmount
            // value copied from the view model.
            glBankReconcile.ClosedAmount = vm.ReconcileEndingBalance;
            db.GLBankReconcile.Add(glBankReconcile);
            // The header is saved on its own before any row refers to its IDGLBankReconcile, so
            // the later save carries only the row updates.
            await db.SaveChangesAsync();

            foreach (var item in gridGLBankReconcileGridCreate)
            {
                // Only cleared rows are handled, and the Description prefix picks the kind of row.
                // Rows starting with neither "Deposit" nor "Payment" are ignored.
                if (item.Clear)
                {
                    if (item.Description.StartsWith("Deposit"))
                    {
                        // One deposit row matches every non-void, not yet reconciled receipt for
                        // the same account, receipt date and deposit batch. For example, three
                        // receipts in one batch on that date are all marked reconciled and linked
                        // to this header.
                        List<ICashReceiptHeader<TKey>> glDepositHeaderList = db.CashReceiptHeader.Where(c => c.GLAccountID.Equals(vm.GLAccountID) && c.GLBankReconcileID == null && c.CashReceiptHeaderStatusSys != "Void" && c.ReceiptDate == item.Date && c.DepositBatch == item.DepositBatch).ToList();
                        if (glDepositHeaderList.Count > 0)
                        {
                            foreach (var glDepositHeader in glDepositHeaderList)
                            {
                                glDepositHeader.Reconciled = true;
                                glDepositHeader.ReconciledDate = item.Date;
                                glDepositHeader.GLBankReconcileID = glBankReconcile.IDGLBankReconcile;
                            }
                        }
                    }

                    else if (item.Description.StartsWith("Payment"))
                    {
                        // Payment rows are matched by RecordID alone. If no payment header has
                        // that ID, the row is skipped without error.
                        ICashPaymentHeader<TKey>? glCashPaymentHeader = db.CashPaymentHeader.Where(c => c.IDCashPaymentHeader.Equals(item.RecordID)).FirstOrDefault();
                        if (glCashPaymentHeader != null)
                        {
                            glCashPaymentHeader.CashPaymentHeaderStatusSys = "Cleared";
                            glCashPaymentHeader.GLBankReconcileID = glBankReconcile.IDGLBankReconcile;
                        }
                    }
                }
            }

            // Commits all receipt and payment changes together. If this save fails, the header
            // from the first save remains.
            await db.SaveChangesAsync();
            return glBankReconcile.IDGLBankReconcile;
        }

        public virtual async Task<GLBankReconcileViewModel> GetGLBankReconcile<GLBankReconcileViewModel>(TKey id) where GLBankReconcileViewModel : class, IGLBankReconcileViewModel<TKey>, new()
        {
            var glBankReconcile = await db.GLBankReconcile.FirstOrDefaultAsync(a => a.IDGLBankReconcile.Equals(id));
            if (glBankReconcile != null)
            {
                GLBankReconcileViewModel vm = new GLBankReconcileViewModel();
                ReflectionCopy(glBankReconcile, vm);

                // Joins the account number and non-null segments with hyphens. For example, 1000
                // with Segment1 "01" and a null Segment2 gives "1000-01". The result is "" when no
                // account matches.
                vm.GLAccountNumber = db.GLAccount.Where(a => a.IDGLAccount.Equals(glBankReconcile.GLAccountID)).Select(a => a.AccountNumber.ToString() + (a.Segment1 == null ? "" : "-" + a.Segment1) + (a.Segment2 == null ? "" : "-" + a.Segment2)).FirstOrDefault() ?? "";
                vm.Description = db.GLAccount.Where(a => a.IDGLAccount.Equals(glBankReconcile.GLAccountID)).Select(a => a.Description).FirstOrDefault() ?? "";
                return vm;
            }
            return null;
        }
        public virtual async Task<TKey?> SaveGLBankReconcile<GLBankReconcileViewModel>(GLBankReconcileViewModel vm) where GLBankReconcileViewModel : class, IGLBankReconcileViewModel<TKey>, new()
        {
            var glBankReconcile = await db.GLBankReconcile.FindAsync(vm.IDGLBankReconcile);
            if (glBankReconcile == null) return null;

            // Unlike AddGLBankReconcile, this does not reassign ClosedAmount from
            // ReconcileEndingBalance and leaves linked receipts and payments as they are.
            ReflectionCopy(vm, glBankReconcile);
            await db.SaveChangesAsync();
            return glBankReconcile.IDGLBankReconcile;
        }

        public virtual async Task<string> DeleteGLBankReconcile(TKey id)
        {
            var glBankReconcile = await db.GLBankReconcile.FindAsync(id);
            if (glBankReconcile == null) return "NOTFOUND";
            // Removes only the reconciliation record. This method does not update the receipts and
            // payments that AddGLBankReconcile marked.
            db.GLBankReconcile.Remove(glBankReconcile);
            await db.SaveChangesAsync();
            return "OK";
        }

    }
}
