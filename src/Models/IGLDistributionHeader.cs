/*
 * Header of a GL distribution with a long and a short description and an active flag; its lines
 * point back to it through GLDistributionHeaderID.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IGLDistributionHeader<TKey> where TKey : struct, IEquatable<TKey>
{
    bool Active { get; set; }
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    string Description { get; set; }
    TKey IDGLDistributionHeader { get; set; }
    string ShortDescription { get; set; }
}
