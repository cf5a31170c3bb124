/*
 * Handles general-ledger journal headers and their detail lines: creating, reading, saving,
 * posting, reversing, copying and deleting them through an IAccountingDbContext. View models and
 * entities are moved back and forth with ReflectionCopy, and each write saves through the context
 * before it returns. GLHeaderStatusSys decides what is allowed. GetGLHeader marks only "Pending"
 * headers as editable, and DeleteGLHeader removes only those. SaveGLHeader with "POST" sets
 * "Posted" when the header's detail lines balance. With "REVERSE" it builds a new pending header
 * whose lines switch between debit and credit.
 */
using Microsoft.EntityFrameworkCore;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels.GLHeader;
using Talrenia.Common.Models;
using Talrenia.Common.EFCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.Validation;
using static Talrenia.Common.Helpers.Reflection;


namespace Talrenia.Accounting.Helpers.GL
{
    public abstract class BaseGLHeaderLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// One context is shared by every method, so each save also writes any other changes that
        /// context is tracking.
        /// </summary>
        readonly IAccountingDbContext<TKey> db;
        public readonly BaseAccountingLogic<TKey> BaseAccountingLogic;

        public BaseGLHeaderLogic(IAccountingDbContext<TKey> db,
                                 BaseAccountingLogic<TKey> baseAccountingLogic)
        {
            this.db = db;
            BaseAccountingLogic = baseAccountingLogic;
        }
        public virtual GLHeaderViewModel NewGLHeader<GLHeaderViewModel>() 
            where GLHeaderViewModel : class, IGLHeaderViewModel<TKey>, new()
        {
            var viewModel = new GLHeaderViewModel();
            // New headers start as "Pending", the only status that GetGLHeader marks as editable
            // and that DeleteGLHeader will remove.
            viewModel.GLHeaderStatusSys = "Pending";
            
            return viewModel;
        }

        public virtual async Task<TKey?> AddGLHeader(IGLHeaderViewModel<TKey> vm)
        {
            var header = db.GLHeader.New();
            ReflectionCopy(vm, header);
            db.GLHeader.Add(header);
            await db.SaveChangesAsync();
            // The key is read after the save, so any key value the save fills in is the one
            // returned.
            return header.IDGLHeader;
        }

        public virtual async Task<IGLHeaderViewModel<TKey>?> GetGLHeader<GLHeaderViewModel>(TKey id) 
            where GLHeaderViewModel : class, IGLHeaderViewModel<TKey>, new()
        {
            var record = await db.GLHeader.FirstOrDefaultAsync(a => a.IDGLHeader.Equals(id));

            if (record != null)
            {
                var viewModel = new GLHeaderViewModel();
                ReflectionCopy(record, viewModel);
                // HasEdit is true only for "Pending". Null or any other status leaves the header
                // read-only to callers.
                viewModel.HasEdit = viewModel.GLHeaderStatusSys == "Pending";
                viewModel.StatusDescription = viewModel.GLHeaderStatusSys ?? "";
                return viewModel;
            }
            else return null;
        }

        public virtual async Task<TKey?> SaveGLHeader<GLHeaderViewModel>(GLHeaderViewModel vm, string PostReverse = "")
            where GLHeaderViewModel : class, IGLHeaderViewModel<TKey>, new()
        {
            // The comparison is exact and case-sensitive. Any other value, including the default
            // empty string, gives a plain save.
            var post = PostReverse == "POST";
            var reverse = PostReverse == "REVERSE";
            var isBalanced = false;
            var hasDetailCheck = false;
            if (post)
            {
                var details = db.GLDetail.Where(a => a.GLHeaderID.Equals(vm.IDGLHeader)).ToList();
                hasDetailCheck = details.Count() >= 2;
                var creditTotal = details.Where(a => a.GLDetailTypeSys == "Credit").Select(a => a.Amount).Sum();
                var debitTotal = details.Where(a => a.GLDetailTypeSys == "Debit").Select(a => a.Amount).Sum();
                // Example: credits 100 and debits 100 balance. Credits 0 and debits 0 do not,
                // because both totals must be nonzero. Credits 100 and debits 90 do not balance
                // either.
                isBalanced = creditTotal != 0 && debitTotal != 0 && creditTotal == debitTotal;

                // A post with fewer than two lines, or with lines that don't balance, returns null
                // before the header is loaded or changed.
                if (!hasDetailCheck) return null;
                if (hasDetailCheck && !isBalanced) return null;
            }

            // Plain saves and posts return the caller's header id. A reversal replaces it with the
            // new header's id.
            TKey ReverseHeaderID = vm.IDGLHeader;
            var header = await db.GLHeader.FindAsync(vm.IDGLHeader);
            if (header == null) return null;
            var currentStatus = header.GLHeaderStatusSys;
            // Only pending headers take the view model's values. The stored status is put back
            // afterwards, so the view model cannot change it through the copy.
            if (currentStatus == "Pending")
            {
                ReflectionCopy(vm, header);
                header.GLHeaderStatusSys = currentStatus;
            }
            // Posting does not look at the current status. It sets "Posted" even on a header that
            // is not pending.
            if (post)
            {
                header.GLHeaderStatusSys = "Posted";
            }
            else if (reverse)
            {
                ReverseHeaderID = CreateReverse(header);
            }
            await db.SaveChangesAsync();
            return ReverseHeaderID;
        }

        /// <summary>
        /// Copies every header field except its key into a new pending header dated now. It saves
        /// that header at once so it gets an id, then clones each detail line under it and saves
        /// again.
        /// </summary>
        private TKey CreateReverse(IGLHeader<TKey> header)
        {
            IGLHeader<TKey> newGLHeader = db.GLHeader.New();
            List<IGLDetail<TKey>> newGLDetails = new List<IGLDetail<TKey>>();
            ReflectionCopy(header, newGLHeader, "IDGLHeader");
            newGLHeader.Description = "Reversed: " + header.Description;
            newGLHeader.PostDate = DateTime.Now;
            newGLHeader.GLHeaderStatusSys = "Pending";
            db.GLHeader.Add(newGLHeader);
            // Saved here so NewGLHeaderID is available for the new detail lines.
            db.SaveChanges();
            var NewGLHeaderID = newGLHeader.IDGLHeader;

            // Create new GLDetails
            var details = db.GLDetail.Where(a => a.GLHeaderID.Equals(header.IDGLHeader)).ToList();
            if (details != null && details.Count() > 0)
            {
                foreach (var detail in details)
                {
                    var newDetail = db.GLDetail.New();
                    ReflectionCopy(detail, newDetail, "IDGLDetail");
                    // "Debit" becomes "Credit", and every other value, "Credit" included, becomes
                    // "Debit".
                    newDetail.GLDetailTypeSys = detail.GLDetailTypeSys == "Debit" ? "Credit" : "Debit";
                    newDetail.GLHeaderID = NewGLHeaderID;
                    newDetail.GLHeader = newGLHeader;
                    newGLDetails.Add(newDetail);
                }
                db.GLDetail.AddRange(newGLDetails);
            }
            // The original header is not changed here. The caller's later SaveChangesAsync writes
            // any other pending edits to it.
            db.SaveChanges();

            return NewGLHeaderID;
        }

        public virtual async Task<string> DeleteGLHeader(TKey id)
        {
            var record = await db.GLHeader.FindAsync(id);
            if (record == null) return "NOTFOUND";
            // Exit if not pending
            if (record.GLHeaderStatusSys != "Pending") return "Pending";

            // Detail lines are removed and saved first, so the header is deleted only after its
            // lines are gone.
            db.GLDetail.RemoveRange(db.GLDetail.Where(d => d.GLHeaderID.Equals(id)));
            await db.SaveChangesAsync();
            db.GLHeader.Remove(record);
            await db.SaveChangesAsync();

            return "OK";
        }
        /// <summary>
        /// Unlike a reversal, this copies only the listed fields. Detail lines keep their original
        /// debit or credit side, account and amount. The method returns null when the source header
        /// is missing.
        /// </summary>
        public virtual TKey? CopyGLHeader(TKey id)
        {
            
            var toCopy = db.GLHeader.Find(id);
            if (toCopy == null) return null;

            IGLHeader<TKey> header = db.GLHeader.New();
            
            header.PostDate = DateTime.Now;
            // Copy props
            header.TableName = toCopy.TableName;
            header.RecordID = toCopy.RecordID;
            header.Description = toCopy.Description;
            header.JournalNote = toCopy.JournalNote;
            header.GLHeaderStatusSys = "Pending";
            db.GLHeader.Add(header);
            // Saved before the details so header.IDGLHeader holds the new key they point to.
            db.SaveChanges();

            var details = db.GLDetail.Where(d => d.GLHeaderID.Equals(toCopy.IDGLHeader)).ToList();
            foreach (var detail in details)
            {
                var newdetail = db.GLDetail.New();
                // Copy props
                newdetail.GLHeaderID = header.IDGLHeader;
                newdetail.GLHeader = header;
                newdetail.GLDetailTypeSys = detail.GLDetailTypeSys;
                newdetail.GLAccountID = detail.GLAccountID;
                newdetail.Amount = detail.Amount;
                db.GLDetail.Add(newdetail);
                // Each copied line is saved on its own inside the loop.
                db.SaveChanges();
            }

            return header.IDGLHeader;
        }

        
        public virtual GLDetailViewModel NewGLDetail<GLDetailViewModel>(TKey GLHeaderID) where GLDetailViewModel : class, IGLDetailViewModel<TKey>, new()
        {
            var viewModel = new GLDetailViewModel();
            viewModel.GLHeaderID = GLHeaderID;
            return viewModel;
        }
        

        public virtual async Task<GLDetailViewModel> GetGLDetail<GLDetailViewModel>(TKey id) where GLDetailViewModel : class, IGLDetailViewModel<TKey>, new()
        {
            var detail = await db.GLDetail.FindAsync(id);
            // A missing detail throws RecordNotFoundException, whereas GetGLHeader returns null
            // for a missing header.
            if (detail == null) throw new RecordNotFoundException("GL Detail not found.");
            var viewModel = new GLDetailViewModel();
            ReflectionCopy(detail, viewModel);

            // If the account is not found, GLAccountDescription and GLAccountNumber keep the view
            // model's defaults.
            var account = db.GLAccount.Find(detail.GLAccountID);
            if (account != null)
            {
                viewModel.GLAccountDescription = account.Description ?? "";
                viewModel.GLAccountNumber = $"{account.AccountNumber}";
            }

            return viewModel;
        }

        public virtual async Task<TKey?> SaveGLDetail<GLDetailViewModel>(GLDetailViewModel vm) 
            where GLDetailViewModel : class, IGLDetailViewModel<TKey>, new()
        {
            // A line whose account id equals the default key is rejected with null, and nothing is
            // written.
            if (vm.GLAccountID.Equals(default(TKey))) return null;
            
            var record = db.GLDetail.Find(vm.IDGLDetail);
            // An id that matches no row adds a new detail. The view model's values are then copied
            // onto either the new or the existing record.
            if (record == null)
            {
                record = db.GLDetail.New();
                db.GLDetail.Add(record);
            }

            ReflectionCopy(vm, record);

            await db.SaveChangesAsync();

            return record.IDGLDetail;
        }

        public virtual async Task<string> DeleteGLDetail(TKey id)
        {
            
            var record = await db.GLDetail.FindAsync(id);
            // Deleting a detail line does not check whether its header is still pending.
            if (record == null) return "NOTFOUND";

            db.GLDetail.Remove(record);
            await db.SaveChangesAsync();

            return "OK";
        }
        
    }
}
