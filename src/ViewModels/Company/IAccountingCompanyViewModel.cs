/*
 * Combines ICompanyViewModel<TKey> and ICompany<TKey> and adds description strings plus decimal
 * balances, open order totals and year-to-date totals for both the purchase and sales sides.
 */
using System;
using Talrenia.Common.Models;
using Talrenia.Company.ViewModels;

namespace Talrenia.Accounting.ViewModels.Company
{
    public interface IAccountingCompanyViewModel<TKey> : ICompanyViewModel<TKey>, ICompany<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        string PaymentTermDescription { get; set; }

        string GLDistributionDescription { get; set; }

        /// <summary>
        /// Open order, balance and YTD values come in purchase and sales pairs, each a non-nullable
        /// decimal, so none of them can be null.
        /// </summary>
        decimal OpenPurchaseOrders { get; set; }

        decimal OpenSalesOrders { get; set; }

        decimal PurchaseBalance { get; set; }

        decimal SalesBalance { get; set; }

        string SalesRepresentativeName { get; set; }

        decimal YTDPurchases { get; set; }

        decimal YTDSales { get; set; }
    }
}
