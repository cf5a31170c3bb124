/*
 * Extends the sales order header view model for a value-type key with a list of detail rows, where
 * the row type must be a class implementing the detail view model for the same key type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Talrenia.Accounting.Models;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.SOHeader
{
    //non default Key
    public interface ISOHeaderViewModel<TKey, SODetailViewModel> : ISOHeaderViewModel<TKey>
        where TKey : struct, IEquatable<TKey>
        where SODetailViewModel : class, ISODetailViewModel<TKey>
    {
        /// <summary>
        /// Rows are typed by the generic parameter, so each implementer picks the concrete detail
        /// class while sharing the header's key type.
        /// </summary>
        List<SODetailViewModel> gridShippingDetail { get; set; }
    }
}
