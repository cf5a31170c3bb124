/*
 * Extends IGLChecking<TKey> with two settable strings, a description and a GL account number held
 * as text.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.GLChecking
{
    public interface IGLCheckingViewModel<TKey> : IGLChecking<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        string Description { get; set; }
        string GLAccountNumber { get; set; }
    }

}
