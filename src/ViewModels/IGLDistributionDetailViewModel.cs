/*
 * Extends IGLDistributionDetail<TKey> with an int account number, a string GL account number, its
 * description and an edit button string.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels
{
    public interface IGLDistributionDetailViewModel<TKey> : IGLDistributionDetail<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        int AccountNumber { get; set; }
        string EditButtonDetail { get; set; }
        string GLAccountDescription { get; set; }
        string GLAccountNumber { get; set; }
    }

}
