/*
 * Forwards every contact operation unchanged to the wrapped IContactLogic, so results, validation
 * and errors are those of that logic. Because each method is virtual, a subclass can override one
 * operation and keep the forwarding for the rest.
 */
using System;
using System.Threading.Tasks;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.Helpers;
using Talrenia.Accounting.ViewModels.Company;
using Talrenia.Common;
using Talrenia.Common.Models;
using Talrenia.Common.Validation;
using Talrenia.Company.Data;
using Talrenia.Company.Helpers;
using Talrenia.Company.ViewModels;

namespace Talrenia.Accounting.Company; 
public class BaseAccountingContactLogic<TKey> : IContactLogic<TKey>
			where TKey : struct, IEquatable<TKey>
{
	private readonly ICompanyDbContext<TKey> db;

	public BaseAccountingLogic<TKey> AccountingLogic { get; init; }

	public IContactLogic<TKey> BaseContactLogic { get; init; }

	/// <summary>
	/// The database context and accounting logic are only stored here and exposed to subclasses,
	/// while baseContactLogic receives all the calls.
	/// </summary>
	public BaseAccountingContactLogic(ICompanyDbContext<TKey> db, BaseAccountingLogic<TKey> accountingLogic, IContactLogic<TKey> baseContactLogic)
	{
		this.db = db;

		this.AccountingLogic = accountingLogic;

		this.BaseContactLogic = baseContactLogic;
	}

	public virtual Task<IContact<TKey>> AddContact(IContact<TKey> contact)
	{
		return BaseContactLogic.AddContact(contact);
	}

	public virtual Task<string> DeleteContact(TKey id)
	{
		return BaseContactLogic.DeleteContact(id);
	}

	public virtual Task<IContact<TKey>> SaveContact(IContact<TKey> contact)
	{
		return BaseContactLogic.SaveContact(contact);
	}

	/// <summary>
	/// The id is an int here rather than TKey and is passed on unchanged.
	/// </summary>
	public virtual Task<IContact<TKey>> SetActive(int id, bool active)
	{
		return BaseContactLogic.SetActive(id, active);
	}

	public virtual Task<ModelStateTracker> ValidateContact(IContactViewModel<TKey> contact)
	{
		return BaseContactLogic.ValidateContact(contact);
	}

	public virtual Task<ContactViewModel> GetContact<ContactViewModel>(TKey id)
			where ContactViewModel : class, IContactViewModel<TKey>, new()
	{
		return BaseContactLogic.GetContact<ContactViewModel>(id);
	}

	/// <summary>
	/// CompanyID is handed to the wrapped logic, which builds the new contact.
	/// </summary>
	public virtual Task<ContactViewModel> NewContact<ContactViewModel>(TKey CompanyID)
			where ContactViewModel : class, IContactViewModel<TKey>, new()
	{
		return BaseContactLogic.NewContact<ContactViewModel>(CompanyID);
	}
}
