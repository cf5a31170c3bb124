/*
 * One line of a GL distribution, holding a GL account and a Percentage, with a nullable link to
 * its distribution header.
 */
using Talrenia.Common.Models;


namespace Talrenia.Accounting.Models;

public interface IGLDistributionDetail<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey GLAccountID { get; set; }
    TKey? GLDistributionHeaderID { get; set; }
    TKey IDGLDistributionDetail { get; set; }
    /// <summary>
    /// Percentage is a decimal with no range here, and lines of one header are not checked to sum
    /// to any total.
    /// </summary>
    decimal Percentage { get; set; }
}
