/*
 * Sends confirmation emails for the sales order that a workflow run points at. Run loads the
 * header by the workflow's record ID and, if it exists, calls the two senders in turn.
 * SalesRepEmail sends one templated email to the order's sales rep. PurchasingAgentEmail sends one
 * email, with the printed order attached, to every Purchasing contact of the bill-to company. Both
 * copy the header into SOHeaderEmailViewModel and then into a view bag dictionary, and both link
 * the email to the SOHeader record.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.Helpers;
using Talrenia.EmailNote.Helpers;
using Talrenia.Workflow.Actions;
using Talrenia.Attachments.Common;
using Talrenia.Attachments.Common.Helpers;
using Talrenia.TelerikReporting;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.Helpers.Sales;
using Talrenia.Accounting.ViewModels.SOHeader;

namespace Talrenia.Accounting.Workflow.Actions.SOHeader
{
    /// <summary>
    /// DisplayName is the label of this action in the workflow designer. The generic arguments set
    /// the options type and the record model.
    /// </summary>
    [ActivityAction(DisplayName = "SO Confirmation Email to Sales Rep and Purchasing Agent")]
    public class SendSOConfirmationEmail<TKey> : ActivityActionBase<TKey, SendSOConfirmationEmailOptions, Models.ISOHeader<TKey>> where TKey : struct, IEquatable<TKey>
    {
        private IAccountingDbContext<TKey> db;
        private IAttachments<TKey> attachmentsHelper;
        private readonly IEmailClient<TKey> EmailClient;
        private string reportsPath;
        private readonly ILogger Logger;
        private readonly ITelerikHelper TelerikHelper;
        private readonly BaseSOHeaderLogic<TKey> SOHeaderLogic;

        public SendSOConfirmationEmail(IServiceProvider serviceProvider, ActivityActionBaseSettings<TKey> settings,
            IAccountingDbContext<TKey> db, IAttachments<TKey> attachmentsHelper, IWebHostEnvironment environment, 
            IEmailClient<TKey> emailClient, ILogger logger, ITelerikHelper telerikHelper, BaseSOHeaderLogic<TKey> soHeaderLogic) : base(serviceProvider, settings)
        {
            this.db = db;
            this.attachmentsHelper = attachmentsHelper;
            // Report files are looked for under the Reports folder of the web root.
            this.reportsPath = Path.Combine(environment.WebRootPath, "Reports");
            EmailClient = emailClient;
            Logger = logger;
            TelerikHelper = telerikHelper;
            SOHeaderLogic = soHeaderLogic;
        }

        public override async Task Run(CancellationToken cancellationToken)
        {
            // The workflow's RecordID is used as the SOHeader key. If no row matches, nothing is
            // sent.
            var soheader = await db.SOHeader.FindAsync(workflow.RecordID);
            if (soheader != null)
            {
                // The two sends run one after the other. If the sales rep email throws, the
                // purchasing agent email is not attempted.
                await SalesRepEmail(soheader);
                await PurchasingAgentEmail(soheader);
            }
        }

        protected virtual async Task SalesRepEmail(Models.ISOHeader<TKey> soheader)
        {
            // The method returns early when the order has no sales rep, or when the rep has no
            // email address.
            if (!soheader.SalesRepID.HasValue) return;
            var salesRep = await db.SalesRep.FindAsync(soheader.SalesRepID);
            // The null-conditional also covers a SalesRepID that matches no rep row.
            if (string.IsNullOrWhiteSpace(salesRep?.EmailAddress)) return;
            var config = await EmailClient.GetConfigurationSettings();
            var info = new SOHeaderEmailViewModel<TKey, ISODetailViewModel<TKey>>();
            Common.Helpers.Reflection.ReflectionCopy(soheader, info);
            // This joins a string, a char and a string, so "Ana" and "Cole" give "Ana Cole".
            info.Recipient = salesRep.FirstName + ' ' + salesRep.LastName;
            info.EmailAddress = salesRep.EmailAddress;
            var viewbag = new Dictionary<string, object>();
            Common.Helpers.Reflection.ReflectionCopyToDictionary(info, viewbag);
            // The second argument names the Razor template to render.
            var emailOptions = new TemplatedEmailRazorOptions<TKey>(config, "Sales Order Confirmation");
            emailOptions.ViewBag = viewbag;
            emailOptions.EmailAddress.Add(info.EmailAddress);
            emailOptions.TableLinks.Add(new TableLink<TKey>("SOHeader", info.IDSOHeader));
            await EmailClient.TemplatedEmailRazor(emailOptions);
        }

        protected virtual async Task PurchasingAgentEmail(Models.ISOHeader<TKey> soheader)
        {

            // This matches contacts of the bill-to company titled "Purchasing" that have a
            // non-blank email. Duplicate addresses are kept.
            var emails = await db.Contact
                .Where(c => c.CompanyID.Equals(soheader.BillToCompanyID) && c.TitleCode == "Purchasing" &&
                    (c.EmailAddress ?? "").Trim() != "")
                .Select(c => c.EmailAddress)
                .ToListAsync();
            if (emails.Count > 0)
            {
                // The order is printed only when at least one recipient exists.
                var binary = await SOHeaderLogic.PrintSalesOrder(soheader.IDSOHeader, TelerikHelper);
                var config = await EmailClient.GetConfigurationSettings();
                var info = new SOHeaderEmailViewModel<TKey, ISODetailViewModel<TKey>>();
                Common.Helpers.Reflection.ReflectionCopy(soheader, info);

                // The file name uses the raw key, e.g. ID 42 gives "Sales Order 42.pdf".
                var attachment = new EmailAttachment()
                {
                    FileName = $"Sales Order {soheader.IDSOHeader}.pdf",
                    Data = binary
                };

         
                var viewbag = new Dictionary<string, object>();
                Common.Helpers.Reflection.ReflectionCopyToDictionary(info, viewbag);
                var attachments = new List<EmailAttachment>();
                attachments.Add(attachment);
                var emailOptions = new TemplatedEmailRazorOptions<TKey>(config, "Sales Order Email");
                emailOptions.ViewBag = viewbag;
                emailOptions.Attachments = attachments;
                // All matching contacts receive one email together.
                emailOptions.EmailAddress.AddRange(emails);
                emailOptions.TableLinks.Add(new TableLink<TKey>("SOHeader", info.IDSOHeader));
                await EmailClient.TemplatedEmailRazor(emailOptions);
            }
        }
    }
}
