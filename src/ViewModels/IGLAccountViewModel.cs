/*
 * Extends IGLAccount<TKey> with account text and a decimal current balance, for any equatable
 * value-type key.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels
{
    public interface IGLAccountViewModel<TKey> : IGLAccount<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        string Account { get; set; }
        decimal CurrentBalance { get; set; }
    }

}
