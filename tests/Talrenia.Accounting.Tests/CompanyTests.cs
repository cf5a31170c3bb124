/*
 * Exercises the accounting company, contact and payment-term logic against the test database.
 * Small subclasses close the generic logic over int keys. The view models derive from the entity
 * classes, so they carry every stored column. Each test drives a record through new, validate,
 * add, read, save and delete, then uses Reread to check what was actually stored.
 */
using Talrenia.Accounting.Company;
using Talrenia.Accounting.ViewModels;
using Talrenia.Accounting.ViewModels.Company;
using Talrenia.Common.Validation;
using Talrenia.Company.Helpers;
using Talrenia.Company.ViewModels;

namespace Talrenia.Accounting.Tests;

using Company = Talrenia.Accounting.Data.Entities.Company;

/// <summary>
/// The plain CompanyLogic is built over the same db that the accounting layer receives, so both
/// work through one context.
/// </summary>
public class AccountingCompanyLogic : BaseAccountingCompanyLogic<int>
{
    public AccountingCompanyLogic(Data.IAccountingDbContext<int> db, AccountingLogic logic) : base(db, logic, new CompanyLogic<int>(db)) { }
}

public class PaymentTermLogic : BaseCompanyPaymentTermLogic<int>
{
    public PaymentTermLogic(Data.IAccountingDbContext<int> db) : base(db) { }
}

/// <summary>
/// Adds the computed descriptions and figures that the accounting read fills in, on top of the
/// stored company columns.
/// </summary>
public class AccountingCompanyVM : Company, IAccountingCompanyViewModel<int>
{
    public string PaymentTermDescription { get; set; }
    public string GLDistributionDescription { get; set; }
    public decimal OpenPurchaseOrders { get; set; }
    public decimal OpenSalesOrders { get; set; }
    public decimal PurchaseBalance { get; set; }
    public decimal SalesBalance { get; set; }
    public string SalesRepresentativeName { get; set; }
    public decimal YTDPurchases { get; set; }
    public decimal YTDSales { get; set; }
}

public class PlainCompanyVM : Company, ICompanyViewModel<int> { }

public class ContactVM : Contact, IContactViewModel<int> { }

public class PaymentTermVM : PaymentTerm, IPaymentTermViewModel<int>
{
    public string Type { get; set; }
}

public class CompanyTests : TestDatabase
{
    [Fact]
    public async Task Company_is_added_and_read_back_with_its_accounting_fields_and_figures()
    {
        var companies = new AccountingCompanyLogic(db, logic);
        var term = Save(new PaymentTerm { Description = "Net 30", DueDays = 30 });
        var rep = Save(new SalesRep { FirstName = "Ada", LastName = "Moss", EmailAddress = "ada@example.test" });
        var distribution = Save(new GLDistributionHeader { Description = "Overheads", Active = true });

        var vm = companies.NewCompany<AccountingCompanyVM>();
        (vm.CompanyNumber, vm.CompanyName, vm.PaymentTermID, vm.SalesRepID, vm.GLDistributionHeaderID) = ("C-1", "Acme", term.IDPaymentTerm, rep.IDSalesRep, distribution.IDGLDistributionHeader);
        // Valid because both the number and the name are set.
        Assert.True(companies.ValidateCompany(vm).IsValid);
        var id = (await companies.AddCompany(vm)).IDCompany;

        Save(new SOHeader { SOHeaderTypeSys = "Sales Order", SOHeaderStatusSys = "Accepted", BillToCompanyID = id, TotalAmount = 400 });
        Save(new ARHeader { ARHeaderTypeSys = "Invoice", ARHeaderStatusSys = "Accepted", BillToCompanyID = id, InvoiceDate = DateTime.Today, TotalAmount = 250, AppliedAmount = 50 });
        var po = Save(new POHeader { POHeaderTypeSys = "Purchase Order", POHeaderStatusSys = "Accepted", POToCompanyID = id, OrderDate = DateTime.Today });
        Save(new PODetail { POHeaderID = po.IDPOHeader, PODetailTypeSys = "Purchase", Quantity = 3, Cost = 10 });
        Save(new APHeader { APHeaderTypeSys = "Payable", APHeaderStatusSys = "Accepted", PayToCompanyID = id, InvoiceDate = DateTime.Today, InvoiceAmount = 120, AppliedAmount = 20 });

        var read = await companies.GetCompany<AccountingCompanyVM>(id, default);
        Assert.Equal(("Acme", "Net 30", "Ada Moss", "Overheads"), (read.CompanyName, read.PaymentTermDescription, read.SalesRepresentativeName, read.GLDistributionDescription));
        // OpenPurchaseOrders is the 3 × 10 = 30 on the purchase line. PurchaseBalance is 120 − 20
        // = 100 unapplied on the payable. SalesBalance is the 400 open order plus the 250 − 50 =
        // 200 unpaid on the invoice, which gives 600.
        Assert.Equal((30m, 400m, 120m, 250m, 100m, 600m), (read.OpenPurchaseOrders, read.OpenSalesOrders, read.YTDPurchases, read.YTDSales, read.PurchaseBalance, read.SalesBalance));
        Assert.Equal("Acme", (await companies.GetCompany<PlainCompanyVM>(id, default)).CompanyName);
        // No company has id 9999, so the read yields null rather than throwing.
        Assert.Null(await companies.GetCompany<AccountingCompanyVM>(9999, default));

        read.CompanyName = "Acme Ltd";
        await companies.SaveCompany(read);
        Assert.Equal("Acme Ltd", Reread().Set<Company>().Single().CompanyName);
        Assert.True(await companies.DeleteCompany(id));
        // The first delete removed the company, so the second finds nothing and returns false.
        Assert.False(await companies.DeleteCompany(id));
    }

    [Fact]
    public void Validation_reports_a_company_without_a_name_or_number()
    {
        var companies = new AccountingCompanyLogic(db, logic);
        var errors = companies.ValidateCompany(new AccountingCompanyVM { CompanyNumber = "C-2" }).Errors;
        // With the number given, only the name is reported.
        Assert.Equal(new[] { "CompanyName" }, errors.Keys);
        // Errors is keyed by field, so a record with neither field set gives two keys.
        Assert.Equal(2, companies.ValidateCompany(new AccountingCompanyVM()).Errors.Count);
    }

    [Fact]
    public async Task Contact_is_added_validated_deactivated_saved_and_deleted()
    {
        var company = Save(new Company { CompanyNumber = "C-1", CompanyName = "Acme" });
        var contacts = new BaseAccountingContactLogic<int>(db, logic, new ContactLogic<int>(db));

        // A new contact comes back already tied to the company and marked active.
        var vm = await contacts.NewContact<ContactVM>(company.IDCompany);
        Assert.Equal((company.IDCompany, true), (vm.CompanyID, vm.Active));
        // Fails because neither a first nor a last name is set yet.
        Assert.False((await contacts.ValidateContact(vm)).IsValid);
        (vm.FirstName, vm.LastName, vm.TitleCode, vm.EmailAddress) = ("Bo", "Lind", "Purchasing", "bo@example.test");
        Assert.True((await contacts.ValidateContact(vm)).IsValid);
        var id = (await contacts.AddContact(vm)).IDContact;

        // SetActive returns the updated contact, so its Active flag can be checked directly.
        Assert.False((await contacts.SetActive(id, false)).Active);
        var read = await contacts.GetContact<ContactVM>(id);
        Assert.Equal(("Bo", false), (read.FirstName, read.Active));
        read.LastName = "Lindqvist";
        await contacts.SaveContact(read);
        Assert.Equal("Lindqvist", Reread().Set<Contact>().Single().LastName);
        Assert.Equal("OK", await contacts.DeleteContact(id));
        // The contact is already gone, so the second delete reports NOTFOUND instead of throwing.
        Assert.Equal("NOTFOUND", await contacts.DeleteContact(id));
        Assert.Empty(Reread().Set<Contact>());
    }

    [Fact]
    public async Task Payment_terms_are_added_read_saved_and_deleted()
    {
        var terms = new PaymentTermLogic(db);
        var vm = terms.NewPaymentTerm<PaymentTermVM>();
        (vm.Description, vm.TermTypeSys, vm.DueDays, vm.DiscountDays, vm.DiscountRate) = ("Net 30, 2% 10", "Days", 30, 10, 2);
        // AddPaymentTerm returns the new id itself, not the record.
        var id = await terms.AddPaymentTerm(vm);

        var read = await terms.GetPaymentTerm<PaymentTermVM>(id);
        // DiscountRate is compared as the double 2d, which is the type the read view model holds.
        Assert.Equal(("Net 30, 2% 10", 30, 2d), (read.Description, read.DueDays, read.DiscountRate));
        read.DueDays = 45;
        Assert.Equal(45, (await terms.SavePaymentTerm(read)).DueDays);
        Assert.Equal(45, Reread().Set<PaymentTerm>().Single().DueDays);
        // Saving an unknown id throws a validation exception carrying this message, unlike the
        // company and contact saves above.
        var missing = await Assert.ThrowsAsync<ModelValidationException>(() => terms.SavePaymentTerm(new PaymentTermVM { IDPaymentTerm = 9999 }));
        Assert.Equal("Payment Term not found", missing.Message);

        Assert.True(await terms.DeletePaymentTerm(id));
        Assert.False(await terms.DeletePaymentTerm(id));
        // After the delete, the read gives null.
        Assert.Null(await terms.GetPaymentTerm<PaymentTermVM>(id));
    }
}
