/*
 * Sends a shipping-notification e-mail for a sales order when a workflow runs this action on the
 * order's record. Run finds the order whose IDSOHeader equals the workflow's RecordID.
 * PurchasingAgentEmail then collects the e-mail addresses of "Purchasing" contacts at the order's
 * bill-to company. The order's values are copied into a view model and then into a dictionary,
 * which becomes the ViewBag of a Razor-templated message. The message is sent through the injected
 * e-mail client and linked to the order's row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talrenia.Workflow.Actions;
using Microsoft.Extensions.Configuration;
using Talrenia.Accounting.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Talrenia.Attachments.Common.Helpers;
using Talrenia.EmailNote.Helpers;
using Talrenia.Accounting.ViewModels.SOHeader;
using System.Linq.Expressions;

namespace Talrenia.Accounting.Workflow.Actions.SOHeader
{
    [ActivityActionAttribute(DisplayName = "Send Shipping Notification to Purchasing Agent")]
    public class SendShippingNotificationEmail<TKey> : ActivityActionBase<TKey, SendShippingNotificationEmailOptions, Talrenia.Accounting.Models.ISOHeader<TKey>> where TKey : struct,IEquatable<TKey>
    {
        private IAccountingDbContext<TKey> db;
        private Talrenia.Attachments.Common.Helpers.IAttachments<TKey> attachmentsHelper;
        private readonly IEmailClient<TKey> EmailClient;


        public SendShippingNotificationEmail(IServiceProvider serviceProvider, ActivityActionBaseSettings<TKey> settings, IAccountingDbContext<TKey> db, Talrenia.Attachments.Common.Helpers.IAttachments<TKey> attachmentsHelper,
            IEmailClient<TKey> emailClient) : base(serviceProvider, settings)
        {
            this.db = db;
            this.attachmentsHelper = attachmentsHelper;
            this.EmailClient = emailClient;
        }

        public override async Task Run(CancellationToken cancellationToken)
        {
            // FirstOrDefaultAsync returns null when no order matches the workflow record, and
            // then nothing is sent.
            Talrenia.Accounting.Models.ISOHeader<TKey> soheader = await db.SOHeader.Where(a => a.IDSOHeader.Equals(this.workflow.RecordID)).FirstOrDefaultAsync();
            if (soheader == null) return;

            await PurchasingAgentEmail(soheader);
        }


        /// <summary>
        /// Being virtual, a derived action can change how recipients are chosen or how the message
        /// is built, while keeping Run's lookup of the order.
        /// </summary>
        protected virtual async Task PurchasingAgentEmail(Talrenia.Accounting.Models.ISOHeader<TKey> soheader)
        {
            // Null, empty and whitespace-only addresses are dropped: " " trims to "" and fails the
            // test. Duplicates are kept, so an address held by two purchasing contacts appears
            // twice in the list.
            var emails = await db.Contact.Where(c => c.CompanyID.Equals(soheader.BillToCompanyID) && c.TitleCode == "Purchasing" && (c.EmailAddress ?? "").Trim() != "").Select(c => c.EmailAddress).ToListAsync();


            // The message goes to the purchasing contacts found here; no contacts means no e-mail
            // at all.
            if (emails.Count > 0)
            {
                // E-mail configuration is fetched only when there is at least one recipient.
                IConfigurationSettings<TKey> emailConfigResult = await EmailClient.GetConfigurationSettings(null);
                var emailview = new SOHeaderEmailViewModel<TKey, ISODetailViewModel<TKey>>();
                // The template sees the order only through these two copies: first into the view
                // model, then from the view model into the dictionary set as ViewBag.
                Talrenia.Common.Helpers.Reflection.ReflectionCopy(soheader, emailview);
                var ViewBagDictionary = new Dictionary<string, object>();
                Talrenia.Common.Helpers.Reflection.ReflectionCopyToDictionary(emailview, ViewBagDictionary);
               
                TemplatedEmailRazorOptions<TKey> modelEmail = new TemplatedEmailRazorOptions<TKey>(emailConfigResult, "Sales Order Shipping Notification")
                {
                    ViewBag = ViewBagDictionary
                };
                modelEmail.EmailAddress.AddRange(emails);
                // The link reads IDSOHeader from the view model, so it depends on the copy above
                // having run first.
                modelEmail.TableLinks.Add(new TableLink<TKey>("SOHeader", emailview.IDSOHeader));
                await EmailClient.TemplatedEmailRazor(modelEmail);
            }
            
        }
    }

    #region Options
    //provide parameters for this activity option works the same as settings but at the option level for this action
    public class SendShippingNotificationEmailOptions
    {
      
    }
    #endregion

}
