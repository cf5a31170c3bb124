/*
 * Extends IARDetail<TKey> with item and unit text, a shipped quantity, an extended price and an
 * edit flag.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.ARHeader
{
    public interface IARDetailViewModel<TKey> : IARDetail<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        string Item { get; set; }
        string UnitOfMeasure { get; set; }
        /// <summary>
        /// Shipped is nullable, so no quantity stays distinct from zero.
        /// </summary>
        decimal? Shipped { get; set; }
        decimal ExtendedPrice { get; set; }
        bool CanEdit { get; set; }
    }

}
