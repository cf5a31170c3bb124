/*
 * Extends IPaymentTerm<TKey> with one settable Type string.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels
{
    public interface IPaymentTermViewModel<TKey> : IPaymentTerm<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        string Type { get; set; }
    }

}
