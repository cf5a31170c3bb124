/*
 * Header of a GL entry. It holds description, note, status string and post date, plus a TableName
 * and RecordID pair.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IGLHeader<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    string Description { get; set; }
    string GLHeaderStatusSys { get; set; }
    TKey IDGLHeader { get; set; }
    string JournalNote { get; set; }
    DateTime? PostDate { get; set; }
    /// <summary>
    /// RecordID is a bare TKey, and the plain TableName string beside it is the only field here
    /// that could say which set it refers to.
    /// </summary>
    TKey RecordID { get; set; }
    string TableName { get; set; }
}
