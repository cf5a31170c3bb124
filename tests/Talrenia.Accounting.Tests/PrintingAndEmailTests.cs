/*
 * Checks report printing and outgoing mail without a mail server. PDFs come from TelerikHelper as
 * bytes searched as ASCII text. Mail goes through PickupFolderEmailClient, which writes messages
 * as .eml files into a temporary folder that Sent loads back with MimeKit. Each test instance gets
 * its own folder, removed in Dispose, and one customer company that the orders, invoices and
 * contacts belong to. The workflow actions run directly, with settings carrying only the record
 * ID.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;
using MimeKit;
using Talrenia.Accounting.Helpers.Sales;
using Talrenia.Accounting.ViewModels.ARHeader;
using Talrenia.Accounting.Workflow.Actions.SOHeader;
using Talrenia.EmailNote.Helpers;
using Talrenia.TelerikReporting;
using Talrenia.Workflow.Actions;

namespace Talrenia.Accounting.Tests;

using Company = Talrenia.Accounting.Data.Entities.Company;

/// <summary>
/// Parameterless, unlike the inventory logic classes; here it is used only to print and as the
/// sales-order logic handed to the confirmation action.
/// </summary>
public class SOHeaderLogic : BaseSOHeaderLogic<int> { }

/// <summary>
/// Adds Recipient so the view model fits the email interface that SendSalesInvoiceEmail takes as
/// its type argument.
/// </summary>
public class ARHeaderEmailVM : ARHeaderVM, IARHeaderEmailViewModel<int>
{
    public string Recipient { get; set; }
}

/// <summary>
/// Minimal host environment for the SO confirmation action. Both roots point at the test output
/// directory, and the file providers stay null.
/// </summary>
public class WebHost : IWebHostEnvironment
{
    public string WebRootPath { get; set; } = AppContext.BaseDirectory;
    public IFileProvider WebRootFileProvider { get; set; }
    public string ApplicationName { get; set; } = "Tests";
    public IFileProvider ContentRootFileProvider { get; set; }
    public string ContentRootPath { get; set; } = AppContext.BaseDirectory;
    public string EnvironmentName { get; set; } = "Test";
}

public class PrintingAndEmailTests : TestDatabase
{
    /// <summary>
    /// A fresh folder name per test class instance keeps one test's messages out of another's.
    /// </summary>
    private readonly string pickup = Path.Combine(Path.GetTempPath(), "acct-pickup-" + Guid.NewGuid().ToString("N"));
    private readonly PickupFolderEmailClient<int> email;
    private readonly TelerikHelper reports = new();
    private readonly Logger logger = new();
    private readonly Company customer;

    public PrintingAndEmailTests()
    {
        email = new PickupFolderEmailClient<int>(new EmailConfigurationSettings<int>
        {
            SenderAddress = "accounts@talrenia.test",
            PickupFolder = pickup,
            TemplateFolder = Path.Combine(AppContext.BaseDirectory, "EmailTemplates")
        });
        customer = Save(new Company { CompanyNumber = "C-1", CompanyName = "Kerr & Daughters" });
    }

    /// <summary>
    /// Deletes the folder and every message in it before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        if (Directory.Exists(pickup)) Directory.Delete(pickup, true);
        base.Dispose();
    }

    /// <summary>
    /// Messages in file-name order, or an empty list when nothing was written, since the folder may
    /// not exist yet.
    /// </summary>
    private List<MimeMessage> Sent()
        => Directory.Exists(pickup) ? Directory.GetFiles(pickup, "*.eml").OrderBy(f => f).Select(f => MimeMessage.Load(f)).ToList() : new();

    // The HTML body as a mail reader shows it, entities decoded.
    private static string Read(MimeMessage message) => WebUtility.HtmlDecode(message.HtmlBody);

    /// <summary>
    /// PDF bytes read as ASCII so that the header and the text markers can be found with string
    /// asserts.
    /// </summary>
    private static string Text(byte[] pdf) => Encoding.ASCII.GetString(pdf);

    /// <summary>
    /// An accepted sales order for the customer, with a PO number, city and shipping method that
    /// the mail bodies quote.
    /// </summary>
    private SOHeader Order(int? salesRep = null)
        => Save(new SOHeader { SOHeaderTypeSys = "Sales Order", SOHeaderStatusSys = "Accepted", BillToCompanyID = customer.IDCompany, BillToCompanyName = "Kerr & Daughters", CustomerPONumber = "PO-9", SalesRepID = salesRep, TotalAmount = 120m, ShipToCity = "York", ShippingMethodCode = "UPS" });

    /// <summary>
    /// Active contact at the customer; the title decides whether the actions treat it as a
    /// Purchasing contact.
    /// </summary>
    private void Contact(string title, string address) => Save(new Contact { CompanyID = customer.IDCompany, TitleCode = title, EmailAddress = address, FirstName = "N", LastName = title, Active = true });

    [Fact]
    public async Task Invoice_sales_order_and_work_order_print_as_PDFs_naming_report_and_record()
    {
        // No records are saved for IDs 7, 8, 12 and 3. The asserts check only the PDF header, the
        // report name and the ID parameter written into the output.
        var invoicePdf = await new ARHeaderLogic(db, logic, logger).PrintSalesInvoice(7, reports);
        var otherPdf = await new ARHeaderLogic(db, logic, logger).PrintSalesInvoice(8, reports);
        var orderPdf = await new SOHeaderLogic().PrintSalesOrder(12, reports);
        var workOrderPdf = await new WorkOrderLogic(db, logic).PrintWorkOrder(3, reports);

        Assert.All(new[] { invoicePdf, orderPdf, workOrderPdf }, pdf => Assert.StartsWith("%PDF-1.4", Text(pdf)));
        Assert.Contains("(Report: Sales Invoice Report.trdp)", Text(invoicePdf));
        Assert.Contains("(ARHeaderID = 7)", Text(invoicePdf));
        // Different invoice IDs give different bytes.
        Assert.NotEqual(Text(invoicePdf), Text(otherPdf));
        Assert.Contains("(SOHeaderID = 12)", Text(orderPdf));
        Assert.Contains("(Report: Work Order Report.trdp)", Text(workOrderPdf));
        Assert.Contains("(WorkOrderID = 3)", Text(workOrderPdf));
    }

    [Fact]
    public async Task Sales_invoice_email_goes_to_the_invoice_address_with_the_PDF()
    {
        var invoices = new ARHeaderLogic(db, logic, logger);
        var invoice = Save(new ARHeader { ARHeaderTypeSys = "Invoice", ARHeaderStatusSys = "Accepted", BillToCompanyID = customer.IDCompany, BillToCompanyName = "Kerr & Daughters", TotalAmount = 99.50m, InvoiceDate = new DateTime(2026, 3, 1) });
        Save(new Contact { CompanyID = customer.IDCompany, FirstName = "Kim", LastName = "Roe", EmailAddress = "kim@acme.test" });
        var vm = await invoices.GetARHeader<ARHeaderVM>(invoice.IDARHeader);
        // The recipient comes from the view model; the contact saved with the same address
        // supplies the greeting name.
        vm.EmailAddress = "kim@acme.test";

        Assert.True(await invoices.SendSalesInvoiceEmail<ARHeaderEmailVM>(vm, "Reports", null, email, reports, logger));

        var message = Sent().Single();
        Assert.Equal("kim@acme.test", message.To.Mailboxes.Single().Address);
        Assert.Equal($"Sales Invoice {invoice.IDARHeader}", message.Subject);
        Assert.Contains("Dear Kim Roe,", Read(message));
        Assert.Contains("for Kerr & Daughters,", Read(message));
        var attachment = (MimePart)message.Attachments.Single();
        Assert.Equal($"Sales Invoice {invoice.IDARHeader}.pdf", attachment.FileName);
        // The X-Table-Link header ties the message back to its ARHeader record.
        Assert.Equal($"ARHeader:{invoice.IDARHeader}", message.Headers["X-Table-Link"]);

        // A missing invoice returns false, logs exactly one error and adds no message.
        Assert.False(await invoices.SendSalesInvoiceEmail<ARHeaderEmailVM>(new ARHeaderVM { IDARHeader = 9999, EmailAddress = "kim@acme.test" }, "Reports", null, email, reports, logger));
        Assert.Single(logger.Errors);
        Assert.Single(Sent());
    }

    [Fact]
    public async Task SO_confirmation_mails_the_sales_rep_and_the_purchasing_contacts_with_the_PDF()
    {
        var rep = Save(new SalesRep { FirstName = "Ada", LastName = "Moss", EmailAddress = "ada@talrenia.test" });
        var order = Order(rep.IDSalesRep);
        Contact("Purchasing", "buyer1@acme.test");
        Contact("Purchasing", "buyer2@acme.test");
        Contact("Sales", "seller@acme.test");
        Contact("Purchasing", " ");
        // The settings carry only the order's ID; the rep and the customer's contacts are found
        // from it.
        var action = new SendSOConfirmationEmail<int>(null, new ActivityActionBaseSettings<int> { RecordID = order.IDSOHeader }, db, null, new WebHost(), email, logger, reports, new SOHeaderLogic());

        await action.Run(CancellationToken.None);

        var sent = Sent();
        // Two messages go out: the confirmation to the sales rep, and the order PDF to the
        // Purchasing contacts. The Sales contact and the blank Purchasing address receive nothing.
        Assert.Equal(2, sent.Count);
        var toRep = sent.Single(m => m.Subject == $"Sales Order {order.IDSOHeader} Confirmation");
        Assert.Equal(new[] { "ada@talrenia.test" }, toRep.To.Mailboxes.Select(m => m.Address));
        Assert.Contains("Dear Ada Moss,", Read(toRep));
        Assert.Contains("for Kerr & Daughters has been confirmed", Read(toRep));
        var toBuyers = sent.Single(m => m.Subject == $"Sales Order {order.IDSOHeader}");
        // Address order is not fixed, so the addresses are sorted before comparing.
        Assert.Equal(new[] { "buyer1@acme.test", "buyer2@acme.test" }, toBuyers.To.Mailboxes.Select(m => m.Address).OrderBy(a => a));
        Assert.Equal($"Sales Order {order.IDSOHeader}.pdf", ((MimePart)toBuyers.Attachments.Single()).FileName);
        Assert.Contains("PO-9", Read(toBuyers));
    }

    [Fact]
    public async Task Shipping_notification_goes_to_the_purchasing_contacts_only_when_there_are_some()
    {
        var order = Order();
        var action = new SendShippingNotificationEmail<int>(null, new ActivityActionBaseSettings<int> { RecordID = order.IDSOHeader }, db, null, email);
        // Without Purchasing contacts, Run sends nothing.
        await action.Run(CancellationToken.None);
        Assert.Empty(Sent());

        Contact("Purchasing", "buyer1@acme.test");
        Contact("Accounts", "ap@acme.test");
        // The same action, run again, now mails only the Purchasing contact and skips the Accounts
        // one.
        await action.Run(CancellationToken.None);

        var message = Sent().Single();
        Assert.Equal(new[] { "buyer1@acme.test" }, message.To.Mailboxes.Select(m => m.Address));
        Assert.Equal($"Sales Order {order.IDSOHeader} Shipped", message.Subject);
        Assert.Contains("for Kerr & Daughters, your purchase order PO-9, has shipped to York by UPS", Read(message));
        Assert.Equal($"SOHeader:{order.IDSOHeader}", message.Headers["X-Table-Link"]);
    }
}
