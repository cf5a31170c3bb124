// Replacement of the maker's Talrenia.Common.Models module: the shared record contracts that the
// accounting library reads (code tables, audit fields, companies, contacts) and its status results.
namespace Talrenia.Common.Models;

/// <summary>A system value table row: the value the records store and its description.</summary>
public interface ISysCode
{
    string SysValue { get; set; }
    string Description { get; set; }
}

/// <summary>A user-maintained code table row.</summary>
public interface ICode
{
    string Code { get; set; }
    string Description { get; set; }
    bool Active { get; set; }
    int Sequence { get; set; }
}

public interface IAudit
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
}

public interface ICompany<TKey> where TKey : struct, IEquatable<TKey>
{
    TKey IDCompany { get; set; }
    string CompanyNumber { get; set; }
    string CompanyName { get; set; }
    string Address1 { get; set; }
    string Address2 { get; set; }
    string City { get; set; }
    string State { get; set; }
    string ZipCode { get; set; }
    string Country { get; set; }
    decimal? CreditLimit { get; set; }
    TKey? PaymentTermID { get; set; }
    TKey? SalesRepID { get; set; }
    TKey? GLDistributionHeaderID { get; set; }
}

public interface IContact<TKey> where TKey : struct, IEquatable<TKey>
{
    TKey IDContact { get; set; }
    TKey CompanyID { get; set; }
    string FirstName { get; set; }
    string LastName { get; set; }
    string TitleCode { get; set; }
    string EmailAddress { get; set; }
    bool Active { get; set; }
}

public class StatusResult
{
    public string status { get; set; }
    public string message { get; set; }
}

public class StatusResult<T> : StatusResult
{
    public T data { get; set; }
}
