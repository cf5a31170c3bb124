/*
 * Extends IAPApproval<TKey> with settable amount, company, check, payment-term and flag
 * properties, for any value-type key that implements IEquatable<TKey>.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.APApproval
{
    public interface IAPApprovalViewModel<TKey> : IAPApproval<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        decimal Amount { get; set; }
        decimal APHeaderAppliedAmount { get; set; }
        string APHeaderTypeSys { get; set; }
        bool Approved { get; set; }
        /// <summary>
        /// CheckNumber is nullable, so it can hold no number at all, which is distinct from zero.
        /// </summary>
        int? CheckNumber { get; set; }
        string CompanyName { get; set; }
        decimal DiscountableAmount { get; set; }
        bool Pay { get; set; }
        /// <summary>
        /// PaymentTermID is an int whatever TKey is.
        /// </summary>
        int PaymentTermID { get; set; }
    }
}
