/*
 * Extends ISOHeader<TKey> with number, type and status text, bill-to and ship-to strings, a
 * subtotal, a type description, a company number, an email address, a nullable TemporaryGUID and a
 * workflow view model.
 */
using System;
using Talrenia.Common.Models;
using Talrenia.Workflow.ViewModels;

namespace Talrenia.Accounting.ViewModels.SOHeader
{
    public interface ISOHeaderViewModel<TKey>  : ISOHeader<TKey>
        where TKey : struct, IEquatable<TKey> 
    {
        string SOHeaderNumberString { get; set; }
        string SOHeaderType { get; set; }
        string SOHeaderStatus { get; set; }

        string BillTo { get; set; }
        string BillToName { get; set; }

        string ShipTo { get; set; }
        string ShipToName { get; set; }
        decimal SubtotalAmount { get; set; }
        string TypeDescription { get; set; }
        string CompanyNumber { get; set; }
        Guid? TemporaryGUID { get; set; }

        string EmailAddress { get; set; }
        /// <summary>
        /// WorkFlowVM is typed WorkFlowViewModel&lt;TKey&gt;, so the workflow uses the same key
        /// type parameter; it is the only use of the Talrenia.Workflow.ViewModels import.
        /// </summary>
        WorkFlowViewModel<TKey> WorkFlowVM { get; set; }
    }

}
