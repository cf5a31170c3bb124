/*
 * Extends ISODetail<TKey> with item, quantity, price and edit members; the Reinforced.Typings
 * TsInterface attribute marks it for TypeScript interface generation.
 */
using System;
using Talrenia.Common.Models;
using Reinforced.Typings.Attributes;

namespace Talrenia.Accounting.ViewModels.SOHeader
{
    [TsInterface]
    public interface ISODetailViewModel<TKey> : ISODetail<TKey> 
        where TKey : struct, IEquatable<TKey> 
    {
        /// <summary>
        /// The explicit public modifier on some members changes nothing, since interface members
        /// are public by default.
        /// </summary>
        public string Item { get; set; }
        public string UnitOfMeasure { get; set; }
        public decimal? Shipped { get; set; }
        public decimal ExtendedPrice { get; set; }
        decimal RemainingQuantity { get; set; }
        decimal ReleaseQuantity { get; set; }
        string SODetailTypeDescription { get; set; }
        string ID { get; set; }
        bool Checked { get; set; }
        /// <summary>
        /// TemporaryGUID is nullable, so a row can exist without one.
        /// </summary>
        Guid? TemporaryGUID { get; set; }
        public bool CanEdit { get; set; }
    }
}
