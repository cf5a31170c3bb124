using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Talrenia.Accounting.Data;
using Talrenia.CodeMaintenance;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;
using Talrenia.Common.Validation;

namespace Talrenia.Accounting.Helpers.GL {
  /// <summary>
  /// Holds the rules for general-ledger subcategory codes, with code-wide checks handed to the
  /// shared code maintenance logic.
  /// </summary>
  public class BaseGLSubCategoryLogic<TKey> where TKey : struct, IEquatable<TKey>{

    private readonly IAccountingDbContext<TKey> db;

    public readonly BaseCodeMaintenanceLogic<TKey> BaseCodeMaintenanceLogic;

    public BaseGLSubCategoryLogic(IAccountingDbContext<TKey> db, BaseCodeMaintenanceLogic<TKey> baseCodeMaintenanceLogic) {
      this.db = db;
      this.BaseCodeMaintenanceLogic = baseCodeMaintenanceLogic;
    }

    /// <summary>
    /// Create a new CodeGLSubcategory instance, and return it. Generally speaking, run this to 
    /// populate the initial client model in a controller or view, and then re-run in HttpPost.
    /// </summary>
    /// <returns>The new model.</returns>
    public virtual async Task<ICodeGLSubcategory> NewGLSubCategory() {
      ICodeGLSubcategory codeGLSubcategory = db.CodeGLSubcategory.New();
      // DefaultIfEmpty makes an empty table yield the default sequence, so the first code gets
      // default + 1 instead of MaxAsync throwing on no rows. Two callers running this at once can
      // read the same maximum and get the same sequence.
      codeGLSubcategory.Sequence = await db.CodeGLSubcategory.Select(c => c.Sequence).DefaultIfEmpty().MaxAsync() + 1;
      codeGLSubcategory.Active = true;
      return codeGLSubcategory;
    }

    /// <summary>
    /// Validate the model for both new and editing.
    /// </summary>
    /// <returns>ModelState</returns>
    public virtual async Task<ModelStateTracker> ValidateGLSubCategory(ICodeGLSubcategory codeGLSubcategory) {
      // Base code rules are checked first, and the category and in-use errors are added to the
      // same tracker, so every error is returned together.
      ModelStateTracker ModelState = await BaseCodeMaintenanceLogic.ValidateCode(codeGLSubcategory, db.CodeGLSubcategory.GetEntityType());

      if (String.IsNullOrWhiteSpace(codeGLSubcategory.GLCategorySys)) {
        ModelState.AddModelError(nameof(codeGLSubcategory.GLCategorySys), "Category is required");
      }

      // The in-use check runs only when the model is being set inactive, and it counts only active
      // ledger accounts, so inactive accounts still pointing at this code never block
      // deactivation.
      if (!codeGLSubcategory.Active && await db.GLAccount.Where(a => a.GLSubcategoryCode == codeGLSubcategory.Code && a.Active).AnyAsync()) {
        ModelState.AddModelError(nameof(codeGLSubcategory.Active), "Subcategory is in use, and cannot be inactive.");
      }

      return ModelState;
    }

    /// <summary>
    /// Add the code to the database.
    /// </summary>
    /// <param name="codeGLSubcategory">The CodeGLSubcategory instance to be added.</param>
    public virtual async Task<ICodeGLSubcategory> AddGLSubCategory(ICodeGLSubcategory codeGLSubcategory) {
      // A fresh entity from the set is filled by copying the incoming model into it, and that
      // entity is the one added and returned.
      ICodeGLSubcategory model = db.CodeGLSubcategory.New();
      Talrenia.Common.Helpers.Reflection.ReflectionCopy(codeGLSubcategory, model);
      db.CodeGLSubcategory.Add(model);
      await db.SaveChangesAsync();
      return model;
    }

    /// <summary>
    /// Get the code based on id.
    /// </summary>
    /// <param name="id">the id</param>
    /// <returns>Returns the model.</returns>
    public virtual async Task<ICodeGLSubcategory> GetGLSubCategory(string id) {
      return await db.CodeGLSubcategory.Where(a => a.Code.Equals(id)).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Check to see if a code exists for the given id.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>true or false as appropriate.</returns>
    public virtual async Task<bool> CodeGLSubcategoryExists(string id) {
      return await db.CodeGLSubcategory.AnyAsync(e => e.Code == id);
    }

    /// <summary>
    /// Update the code.
    /// </summary>
    /// <param name="codeGLSubcategory">The CodeGLSubcategory instance.</param>
    public virtual async Task<ICodeGLSubcategory> SaveGLSubCategory(ICodeGLSubcategory codeGLSubcategory) {
      // FindAsync looks the row up by Code as its key. It is the tracked instance that gets the
      // copied values, so SaveChangesAsync writes them.
      ICodeGLSubcategory model = await db.CodeGLSubcategory.FindAsync(codeGLSubcategory.Code);
      Talrenia.Common.Helpers.Reflection.ReflectionCopy(codeGLSubcategory, model);
      await db.SaveChangesAsync();
      return model;
    }

    /// <summary>
    /// Delete the code.
    /// </summary>
    /// <param name="id">The CodeGLSubcategory id.</param>
    public virtual async Task DeleteGLSubCategory(string id) {
      ICodeGLSubcategory codeGLSubcategory = await db.CodeGLSubcategory.FindAsync(id);
      if (codeGLSubcategory == null) return;
      db.CodeGLSubcategory.Remove(codeGLSubcategory);
      await db.SaveChangesAsync();
    }
  }
}
