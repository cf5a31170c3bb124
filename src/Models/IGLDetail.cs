/*
 * One amount line of a GL header, charged to a GL account, with both a navigation property and a
 * key pointing at its header.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IGLDetail<TKey> where TKey : struct, IEquatable<TKey>
{
    /// <summary>
    /// GLHeader and GLHeaderID are set separately, and nothing here keeps them referring to the
    /// same header.
    /// </summary>
    IGLHeader<TKey> GLHeader { get; set; }
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    decimal Amount { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey GLAccountID { get; set; }
    string GLDetailTypeSys { get; set; }
    TKey GLHeaderID { get; set; }
    TKey IDGLDetail { get; set; }
}
