/*
 * Adds display members to the work order header contract for an equatable value-type key; the
 * region marks them as read from the database, next to the inherited header members.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Talrenia.Accounting.Models;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.WorkOrderHeader
{
    //non default Key
    public interface IWorkOrderHeaderViewModel<TKey>
        : IWorkOrderHeader<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        #region from db
        public string CompanyName { get; set; }
        public string CompanyNumber { get; set; }
        public string IssueLocation { get; set; }
        public string ItemDescription { get; set; }
        public string ItemNumber { get; set; }
        public string ReceiptLocation { get; set; }
        public string SalesOrderNumber { get; set; }
        /// <summary>
        /// Nullable, so a header can exist with no temporary identifier; no rule here says when one
        /// is assigned.
        /// </summary>
        public Guid? TemporaryGUID { get; set; }
       
        /// <summary>
        /// Declared here as a plain settable string, so implementers decide how the number is
        /// filled.
        /// </summary>
        public string WorkOrderNumber { get; set; }
        #endregion
    }
}
