// Replacement of the maker's company module (Talrenia.Company): its context contract, view model
// contracts, logic contracts, and a small working company and contact logic over that context.
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.EFCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;
using Talrenia.Common.Validation;
using Talrenia.Company.Data;
using Talrenia.Company.ViewModels;

namespace Talrenia.Company.Data
{
    public interface ICompanyDbContext<TKey> : IDbContext where TKey : struct, IEquatable<TKey>
    {
        GenericDbSet<ICompany<TKey>> Company { get; }
        GenericDbSet<IContact<TKey>> Contact { get; }
    }
}

namespace Talrenia.Company.ViewModels
{
    public interface ICompanyViewModel<TKey> : ICompany<TKey> where TKey : struct, IEquatable<TKey> { }

    public interface IContactViewModel<TKey> : IContact<TKey> where TKey : struct, IEquatable<TKey> { }
}

namespace Talrenia.Company.Helpers
{
    public interface ICompanyLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        Task<ICompany<TKey>> AddCompany(ICompany<TKey> vm);
        Task<bool> DeleteCompany(TKey id);
        Task<CompanyViewModel> GetCompany<CompanyViewModel>(TKey id, CancellationToken cancellationToken)
            where CompanyViewModel : class, ICompanyViewModel<TKey>, new();
        CompanyViewModel NewCompany<CompanyViewModel>() where CompanyViewModel : class, ICompany<TKey>, new();
        Task<ICompany<TKey>> SaveCompany(ICompany<TKey> vm);
        ModelStateTracker ValidateCompany(ICompany<TKey> company);
    }

    public interface IContactLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        Task<IContact<TKey>> AddContact(IContact<TKey> contact);
        Task<string> DeleteContact(TKey id);
        Task<IContact<TKey>> SaveContact(IContact<TKey> contact);
        Task<IContact<TKey>> SetActive(int id, bool active);
        Task<ModelStateTracker> ValidateContact(IContactViewModel<TKey> contact);
        Task<ContactViewModel> GetContact<ContactViewModel>(TKey id) where ContactViewModel : class, IContactViewModel<TKey>, new();
        Task<ContactViewModel> NewContact<ContactViewModel>(TKey CompanyID) where ContactViewModel : class, IContactViewModel<TKey>, new();
    }

    public class CompanyLogic<TKey> : ICompanyLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        private readonly ICompanyDbContext<TKey> db;

        public CompanyLogic(ICompanyDbContext<TKey> db)
        {
            this.db = db;
        }

        public async Task<ICompany<TKey>> AddCompany(ICompany<TKey> vm)
        {
            var company = db.Company.New();
            Reflection.ReflectionCopy(vm, company, nameof(ICompany<TKey>.IDCompany));
            db.Company.Add(company);
            await db.SaveChangesAsync();
            return company;
        }

        public async Task<bool> DeleteCompany(TKey id)
        {
            var company = await db.Company.FindAsync(id);
            if (company == null) return false;
            db.Contact.RemoveRange(db.Contact.Where(c => c.CompanyID.Equals(id)));
            db.Company.Remove(company);
            await db.SaveChangesAsync();
            return true;
        }

        public async Task<CompanyViewModel> GetCompany<CompanyViewModel>(TKey id, CancellationToken cancellationToken)
            where CompanyViewModel : class, ICompanyViewModel<TKey>, new()
        {
            var company = await db.Company.FirstOrDefaultAsync(c => c.IDCompany.Equals(id), cancellationToken);
            if (company == null) return null;
            var vm = new CompanyViewModel();
            Reflection.ReflectionCopy(company, vm);
            return vm;
        }

        public CompanyViewModel NewCompany<CompanyViewModel>() where CompanyViewModel : class, ICompany<TKey>, new()
        {
            return new CompanyViewModel();
        }

        public async Task<ICompany<TKey>> SaveCompany(ICompany<TKey> vm)
        {
            var company = await db.Company.FindAsync(vm.IDCompany);
            if (company == null) throw new RecordNotFoundException("Company not found.");
            Reflection.ReflectionCopy(vm, company);
            await db.SaveChangesAsync();
            return company;
        }

        public ModelStateTracker ValidateCompany(ICompany<TKey> company)
        {
            var tracker = new ModelStateTracker();
            if (string.IsNullOrWhiteSpace(company.CompanyNumber))
                tracker.AddModelError(nameof(company.CompanyNumber), "Company number is required.");
            if (string.IsNullOrWhiteSpace(company.CompanyName))
                tracker.AddModelError(nameof(company.CompanyName), "Company name is required.");
            return tracker;
        }
    }

    public class ContactLogic<TKey> : IContactLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        private readonly ICompanyDbContext<TKey> db;

        public ContactLogic(ICompanyDbContext<TKey> db)
        {
            this.db = db;
        }

        public async Task<IContact<TKey>> AddContact(IContact<TKey> contact)
        {
            var model = db.Contact.New();
            Reflection.ReflectionCopy(contact, model, nameof(IContact<TKey>.IDContact));
            db.Contact.Add(model);
            await db.SaveChangesAsync();
            return model;
        }

        public async Task<string> DeleteContact(TKey id)
        {
            var model = await db.Contact.FindAsync(id);
            if (model == null) return "NOTFOUND";
            db.Contact.Remove(model);
            await db.SaveChangesAsync();
            return "OK";
        }

        public async Task<IContact<TKey>> SaveContact(IContact<TKey> contact)
        {
            var model = await db.Contact.FindAsync(contact.IDContact);
            if (model == null) throw new RecordNotFoundException("Contact not found.");
            Reflection.ReflectionCopy(contact, model);
            await db.SaveChangesAsync();
            return model;
        }

        public async Task<IContact<TKey>> SetActive(int id, bool active)
        {
            var model = await db.Contact.FindAsync(id);
            if (model == null) return null;
            model.Active = active;
            await db.SaveChangesAsync();
            return model;
        }

        public Task<ModelStateTracker> ValidateContact(IContactViewModel<TKey> contact)
        {
            var tracker = new ModelStateTracker();
            if (string.IsNullOrWhiteSpace(contact.FirstName) && string.IsNullOrWhiteSpace(contact.LastName))
                tracker.AddModelError(nameof(contact.LastName), "Contact name is required.");
            if (contact.CompanyID.Equals(default(TKey)))
                tracker.AddModelError(nameof(contact.CompanyID), "Company is required.");
            return Task.FromResult(tracker);
        }

        public async Task<ContactViewModel> GetContact<ContactViewModel>(TKey id) where ContactViewModel : class, IContactViewModel<TKey>, new()
        {
            var model = await db.Contact.FindAsync(id);
            if (model == null) return null;
            var vm = new ContactViewModel();
            Reflection.ReflectionCopy(model, vm);
            return vm;
        }

        public Task<ContactViewModel> NewContact<ContactViewModel>(TKey CompanyID) where ContactViewModel : class, IContactViewModel<TKey>, new()
        {
            return Task.FromResult(new ContactViewModel { CompanyID = CompanyID, Active = true });
        }
    }
}
