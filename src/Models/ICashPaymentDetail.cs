/*
 * One detail line of a cash payment, with an amount, a type string and a RecordID whose target
 * this type does not fix.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface ICashPaymentDetail<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    decimal Amount { get; set; }
    string CashPaymentDetailTypeSys { get; set; }
    TKey CashPaymentHeaderID { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    TKey IDCashPaymentDetail { get; set; }
    /// <summary>
    /// RecordID is required here, unlike the nullable RecordID in ICashReceiptDetail.
    /// </summary>
    TKey RecordID { get; set; }
}
