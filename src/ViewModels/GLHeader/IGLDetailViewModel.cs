/*
 * Extends IGLDetail<TKey> with account numbers, credit and debit values, description texts, an
 * edit string, a post date and a PreventEdit flag.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.GLHeader
{
    public interface IGLDetailViewModel<TKey> : IGLDetail<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// AccountNumber is an int while GLAccountNumber is a string, so the two are separate
        /// settable values.
        /// </summary>
        int AccountNumber { get; set; }
        decimal Credit { get; set; }
        /// <summary>
        /// CreditAmount and DebitAmount are nullable beside the non-nullable Credit and Debit, so
        /// only they can hold no value.
        /// </summary>
        decimal? CreditAmount { get; set; }
        decimal Debit { get; set; }
        decimal? DebitAmount { get; set; }
        string Description { get; set; }
        string DetailTypeDescription { get; set; }
        string EditButtonDetail { get; set; }
        string GLAccountDescription { get; set; }
        string GLAccountNumber { get; set; }
        DateTime? PostDate { get; set; }
        bool PreventEdit { get; set; }
    }

}
