/*
 * One fiscal period: year and period strings, start and end dates, description and a Closed flag.
 */
using Talrenia.Common.Models;
namespace Talrenia.Accounting.Models;
public interface IGLPeriod<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    /// <summary>
    /// Closed has no date attached, and with both range dates nullable, this type enforces no
    /// ordering or overlap rule between periods.
    /// </summary>
    bool Closed { get; set; }
    string Description { get; set; }
    DateTime? EndDate { get; set; }
    string FiscalPeriod { get; set; }
    string FiscalYear { get; set; }
    TKey IDGLPeriod { get; set; }
    DateTime? StartDate { get; set; }
}
