using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

/// <summary>
/// Physical count line for an item location.
/// </summary>
public interface IItemPhysicalDetail<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey IDItemPhysicalDetail { get; set; }
    TKey ItemLocationID { get; set; }
}
