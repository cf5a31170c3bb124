using Talrenia.Accounting.Data;
using Talrenia.Common;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Helpers;
/// <summary>
/// Provides a base class for accounting logic operations.
/// </summary>
/// <remarks>This class serves as a foundational implementation for accounting logic, offering common
/// functionality and utilities that can be shared across derived classes. It is designed to streamline the
/// development of accounting-related features by encapsulating reusable components and enforcing consistent
/// patterns.</remarks>
/// <typeparam name="TKey">
/// The type of the key used to uniquely identify accounting transactions or entities.
/// </typeparam>
public abstract partial class BaseAccountingLogic<TKey>
             where TKey : struct, IEquatable<TKey>
{
    /// <summary>
    /// Retrieves the current balance of the specified general ledger account.
    /// </summary>
    /// <remarks>The method calculates the balance by aggregating the amounts of associated posted ledger
    /// transactions. The balance calculation differs based on the account category: for "Assets" and "Expenses", the
    /// balance is the difference between debits and credits; for other categories, the calculation reverses this
    /// difference. If the account does not exist, the method returns zero.</remarks>
    /// <param name="IDGLAccount">The identifier of the general ledger account for which the balance is to be retrieved.</param>
    /// <returns>The current balance of the account as a <see cref="decimal"/>, or zero if the account is not
    /// found.</returns>
    public virtual decimal GetCurrentBalance(TKey IDGLAccount)
    {
        decimal balance = 0, debits = 0, credits = 0;
        var glAccount = db.GLAccount.FirstOrDefault(a => a.IDGLAccount.Equals(IDGLAccount));
        // An unknown account skips both queries and returns 0, the same as an account with no
        // activity.
        if (glAccount != null)
        {
            // Only lines under posted headers count, so draft or other non-posted entries leave
            // the balance unchanged.
            debits = (from h in db.GLHeader
                      join d in db.GLDetail on h.IDGLHeader equals d.GLHeaderID
                      where
                          h.GLHeaderStatusSys == "Posted" &&
                          d.GLAccountID.Equals(IDGLAccount) &&
                          d.GLDetailTypeSys == "Debit"
                      select new { d.Amount }).Sum(g => g.Amount);
            credits = (from h in db.GLHeader
                       join d in db.GLDetail on h.IDGLHeader equals d.GLHeaderID
                       where
                           h.GLHeaderStatusSys == "Posted" &&
                           d.GLAccountID.Equals(IDGLAccount) &&
                           d.GLDetailTypeSys == "Credit"
                       select new { d.Amount }).Sum(g => g.Amount);
            // Assets and expenses count debits as positive, and every other category counts
            // credits as positive. For example, debits of 500 and credits of 200 give 300 for an
            // asset and -300 for a liability.
            if (glAccount.GLCategorySys == "Assets" || glAccount.GLCategorySys == "Expenses")
                balance = debits - credits;
            else
                balance = credits - debits;
        }
        return balance;
    }
    /// <summary>
    /// Posts a void transaction for a cash payment header by creating corresponding general ledger entries.
    /// </summary>
    /// <remarks>This method reverses the original debit and credit entries of the specified cash payment
    /// transaction and records them in the general ledger. The operation ensures that the financial records remain
    /// consistent and accurate by creating new entries with opposite types.</remarks>
    /// <param name="IDCashPaymentHeader">The unique identifier for the cash payment header to be voided. Must reference an existing cash payment
    /// transaction.</param>
    /// <param name="VoidDate">The date on which the void transaction is recorded in the general ledger. Must be a valid date.</param>
    /// <returns>The status "Posted".</returns>
    public virtual string PostCashPaymentHeaderVoid(TKey IDCashPaymentHeader, DateTime VoidDate)
    {
        // The header is saved first so that it gets its IDGLHeader, which every reversing line
        // needs as its GLHeaderID.
        IGLHeader<TKey> currentHeader = db.GLHeader.New();
        currentHeader.Description = "Voiding AP Cash Payment " + IDCashPaymentHeader.ToString();
        currentHeader.TableName = "CashPaymentHeader";
        currentHeader.PostDate = VoidDate;
        currentHeader.GLHeaderStatusSys = "Posted";
        currentHeader.RecordID = IDCashPaymentHeader;
        db.GLHeader.Add(currentHeader);
        db.SaveChanges();

        // This query runs after the header is saved but before the new lines are saved, so it
        // picks up only lines already in the ledger for this payment, never the reversing lines
        // built below.
        List<IGLDetail<TKey>> currentDetails = (from d in db.GLDetail
                                                join h in db.GLHeader on d.GLHeaderID equals h.IDGLHeader
                                                where
                                                  h.TableName == "CashPaymentHeader" &&
                                                  h.RecordID.Equals(IDCashPaymentHeader)
                                                select d).ToList();
        foreach (IGLDetail<TKey> currentDetail in currentDetails) 
        {
            IGLDetail<TKey> d = db.GLDetail.New();
            d.GLHeaderID = currentHeader.IDGLHeader;
            // Only "Credit" turns into "Debit"; any other type, "Debit" included, becomes
            // "Credit".
            d.GLDetailTypeSys = currentDetail.GLDetailTypeSys == "Credit" ? "Debit" : "Credit";
            // The amount keeps its sign and only the type flips, so a debit of 100 is cancelled by
            // a credit of 100 on the same account.
            d.Amount = currentDetail.Amount;
            d.GLAccountID = currentDetail.GLAccountID;
            db.GLDetail.Add(d);
        }
        // All reversing lines are saved together here; if this save fails, the header from the
        // first save stays in the ledger with no lines.
        db.SaveChanges();
        return "Posted";
    }
    /// <summary>
    /// Sums the quantity over every location row for the item, whatever the location or the sign of
    /// each quantity.
    /// </summary>
    public virtual decimal GetItemOnHand(TKey id)
    {
        decimal onHand = db.ItemLocation.
        Where(l => l.ItemMasterID.Equals(id)).
        Select(l => l.Quantity).
        Sum();
        return onHand;
    }
}
