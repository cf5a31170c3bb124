/*
 * Renders the sales order report for one order header as PDF bytes through the given Telerik
 * helper, passing the order's ID as the report's SOHeaderID parameter.
 */
using System;
using System.Threading.Tasks;
using Telerik.Reporting;
using Talrenia.TelerikReporting;

namespace Talrenia.Accounting.Helpers.Sales
{
    public abstract class BaseSOHeaderLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        public virtual async Task<byte[]> PrintSalesOrder(TKey IDSOHeader, ITelerikHelper telerikHelper)
        {
            ParameterCollection parameters = new()
            {
                { "SOHeaderID", IDSOHeader }
            };

            return await telerikHelper.RenderReport("Sales Order Report.trdp", parameters, "PDF");
        }
    }
}
