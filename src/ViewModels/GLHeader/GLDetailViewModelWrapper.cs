/*
 * Wraps a general-ledger detail for a view, keeping the source record in GLDetail next to flat
 * account, amount, date and edit-state properties. Its single constructor needs a non-null detail,
 * since it reads detail.GLAccountID.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq.Expressions;
using Talrenia.Common.Models;
using System;
using Talrenia.Common.Helpers;

namespace Talrenia.Accounting.ViewModels.GLHeader
{
    public class GLDetailViewModelWrapper<TKey> where TKey : struct, IEquatable<TKey>
    {
        public GLDetailViewModelWrapper(IGLDetail<TKey> detail)
        {
            // GLAccountID is assigned after the ReflectionCopy call, so it ends up holding the
            // detail's value whatever that call set.
            Reflection.ReflectionCopy(detail, this);
            GLDetail = detail;
            GLAccountID = detail.GLAccountID;
        }
        public IGLDetail<TKey> GLDetail { get; set; }
        public int AccountNumber { get; set; }
        public string Description { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public string DetailTypeDescription { get; set; }
        public string GLAccountNumber { get; set; }
        public string GLAccountDescription { get; set; }
        public decimal? DebitAmount { get; set; }
        public decimal? CreditAmount { get; set; }
        public string EditButtonDetail { get; set; }
        public DateTime? PostDate { get; set; }
        public bool PreventEdit { get; set; }
        public TKey GLAccountID { get; set; }
    }
}
