/*
 * Provides add, read, update and delete operations for GL account records through an accounting
 * database context, moving fields between view models and entities with Reflection.ReflectionCopy.
 * AddGLAccount and SaveGLAccount apply the same checks, including a duplicate test on account
 * number and two segments. When any check fails they return null instead of throwing. GetGLAccount
 * adds the current balance from the shared BaseAccountingLogic instance, and DeleteGLAccount
 * reports its outcome as a status string.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels;
using Talrenia.Common.EFCore;
using Talrenia.Common.Helpers;

namespace Talrenia.Accounting.Helpers.GL
{
    public abstract class BaseGLAccountLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        private readonly IAccountingDbContext<TKey> db;

        public readonly BaseAccountingLogic<TKey> BaseAccountingLogic;

        public BaseGLAccountLogic(IAccountingDbContext<TKey> db, BaseAccountingLogic<TKey> baseAccountingLogic)
        {
            this.db = db;
            BaseAccountingLogic = baseAccountingLogic;
        }

        /// <summary>
        /// Only sets Active to true on a fresh view model and does not touch the database.
        /// </summary>
        public virtual GLAccountViewModel NewGLAccount<GLAccountViewModel>()
            where GLAccountViewModel : class, IGLAccountViewModel<TKey>, new()
        {
            return new GLAccountViewModel()
            {
                Active = true
            };
        }

        /// <summary>
        /// Returns null without saving if any check fails. The duplicate test runs first, so it
        /// queries the database even for input that the cheaper field checks below would reject.
        /// </summary>
        public virtual async Task<TKey?> AddGLAccount(ViewModels.IGLAccountViewModel<TKey> vm)
        {
            if (duplicateAccountExists(vm))
                return null;
            if (vm.AccountNumber == 0)
                return null;
            if (string.IsNullOrWhiteSpace(vm.GLCategorySys))
                return null;
            if (string.IsNullOrWhiteSpace(vm.GLSubcategoryCode))
                return null;
            if (string.IsNullOrWhiteSpace(vm.Description))
                return null;

            var account = db.GLAccount.New();
            Reflection.ReflectionCopy(vm, account);
            db.GLAccount.Add(account);
            await db.SaveChangesAsync();
            // The key is read after SaveChangesAsync, so a key that is set during saving is the
            // one returned.
            return account.IDGLAccount;
        }

        public virtual async Task<ViewModels.IGLAccountViewModel<TKey>?> GetGLAccount<GLAccountViewModel>(TKey id)
           where GLAccountViewModel : class, IGLAccountViewModel<TKey>, new()
        {
            var entity = await db.GLAccount.Where(a => a.IDGLAccount.Equals(id)).FirstOrDefaultAsync();
            if (entity != null)
            {
                var vm = new GLAccountViewModel();
                Reflection.ReflectionCopy(entity, vm);
                // The balance is not stored on the entity. It is computed from the copied ID after
                // the row is loaded, and this costs a second call.
                vm.CurrentBalance = BaseAccountingLogic.GetCurrentBalance(vm.IDGLAccount);
                return vm;
            }
            return null;
        }

        public virtual async Task<TKey?> SaveGLAccount<GLAccountViewModel>(GLAccountViewModel vm)
            where GLAccountViewModel : class, IGLAccountViewModel<TKey>, new()
        {
            if (duplicateAccountExists(vm))
                return null;
            if (vm.AccountNumber == 0)
                return null;
            if (string.IsNullOrWhiteSpace(vm.GLCategorySys))
                return null;
            if (string.IsNullOrWhiteSpace(vm.GLSubcategoryCode))
                return null;
            if (string.IsNullOrWhiteSpace(vm.Description))
                return null;

            // The ID is taken from the view model before copying; an ID that matches no row
            // gives null.
            var id = vm.IDGLAccount;
            var account = await db.GLAccount.FindAsync(vm.IDGLAccount);
            if (account == null) return null;
            // The values are copied onto the tracked entity found above, so the save that follows
            // writes the changed fields to that row.
            Reflection.ReflectionCopy(vm, account);
            await db.SaveChangesAsync();
            return id;
        }

        public virtual async Task<string> DeleteGLAccount(TKey id)
        {
            var account = await db.GLAccount.FindAsync(id);
            if (account == null) return "NOTFOUND";

            // Any detail row that refers to the account blocks the delete. The method then returns
            // "DETAILS" and leaves the account in place.
            var hasDetails = db.GLDetail.Any(d => d.GLAccountID.Equals(id));
            if (hasDetails)
                return "DETAILS";

            db.GLAccount.Remove(account);
            await db.SaveChangesAsync();
            return "OK";
        }

        /// <summary>
        /// Excluding the account's own ID lets a record be saved again unchanged. For example, an
        /// account with number 1000 and segments A and B passes under its own ID, but a second ID
        /// with 1000, A and B is rejected.
        /// </summary>
        private bool duplicateAccountExists(Models.IGLAccount<TKey> account)
        {
            return db.GLAccount.Any(a => a.AccountNumber == account.AccountNumber &&
                a.Segment1 == account.Segment1 &&
                a.Segment2 == account.Segment2 &&
                !a.IDGLAccount.Equals(account.IDGLAccount));
        }
    }
}
