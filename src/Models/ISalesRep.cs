using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

/// <summary>
/// Sales representative with a name and an e-mail address.
/// </summary>
public interface ISalesRep<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    string EmailAddress { get; set; }
    string FirstName { get; set; }
    TKey IDSalesRep { get; set; }
    string LastName { get; set; }
}
