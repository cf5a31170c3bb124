/*
 * Shape of a GL account: number, two segment strings, description, category and subcategory codes,
 * budget amount, sequence and an active flag.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IGLAccount<TKey> where TKey : struct, IEquatable<TKey>
{
    int AccountNumber { get; set; }
    bool Active { get; set; }
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    decimal BudgetAmount { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    string Description { get; set; }
    /// <summary>
    /// Category and subcategory are held as strings, not keys, so they match lookup entries by
    /// value only.
    /// </summary>
    string GLCategorySys { get; set; }
    string GLSubcategoryCode { get; set; }
    TKey IDGLAccount { get; set; }
    string Segment1 { get; set; }
    string Segment2 { get; set; }
    int Sequence { get; set; }
}
