/*
 * One detail line of a cash receipt, pairing an amount and a discount with a type string and an
 * optional RecordID.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface ICashReceiptDetail<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    decimal Amount { get; set; }
    string CashReceiptDetailTypeSys { get; set; }
    TKey CashReceiptHeaderID { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    decimal Discount { get; set; }
    TKey IDCashReceiptDetail { get; set; }
    /// <summary>
    /// RecordID is nullable here, while ICashPaymentDetail requires it.
    /// </summary>
    TKey? RecordID { get; set; }
}
