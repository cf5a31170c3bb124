using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

/// <summary>
/// Payment term: due days or a "Prox" closing day, and an early-payment discount rate (percent)
/// within a number of discount days.
/// </summary>
public interface IPaymentTerm<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    int ClosingDay { get; set; }
    string Description { get; set; }
    int DiscountDays { get; set; }
    double DiscountRate { get; set; }
    int DueDays { get; set; }
    TKey IDPaymentTerm { get; set; }
    string TermTypeSys { get; set; }
}
