/*
 * Extends a base company logic with accounting data by wrapping another ICompanyLogic and passing
 * most calls straight through to it. Only GetCompany adds work: it loads the company from the
 * wrapped logic and then, if the view model supports accounting fields, fills in lookup
 * descriptions from the database and order and balance figures from AccountingLogic. The virtual
 * methods let a subclass replace any single step.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.Helpers;
using Talrenia.Accounting.ViewModels;
using Talrenia.Accounting.ViewModels.Company;
using Talrenia.Common;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;
using Talrenia.Common.Validation;
using Talrenia.Company.Helpers;
using Talrenia.Company.ViewModels;
namespace Talrenia.Accounting.Company; 
public abstract class BaseAccountingCompanyLogic<TKey> : ICompanyLogic<TKey>
			where TKey : struct, IEquatable<TKey>
{
	/// <summary>
	/// Read only by GetCompany, which uses it to look up payment term, sales rep and GL
	/// distribution rows.
	/// </summary>
	private readonly IAccountingDbContext<TKey> db;

	public BaseAccountingLogic<TKey> AccountingLogic { get; init; }

	public ICompanyLogic<TKey> BaseCompanyLogic { get; init; }

	public BaseAccountingCompanyLogic(IAccountingDbContext<TKey> db, BaseAccountingLogic<TKey> accountingLogic, ICompanyLogic<TKey> companyLogic)
	{
		this.db = db;

		this.AccountingLogic = accountingLogic;

		this.BaseCompanyLogic = companyLogic;
	}

	public virtual Task<ICompany<TKey>> AddCompany(ICompany<TKey> vm)
	{
		return BaseCompanyLogic.AddCompany(vm);
	}

	public virtual Task<bool> DeleteCompany(TKey id)
	{
		return BaseCompanyLogic.DeleteCompany(id);
	}

	/// <summary>
	/// A null result from the wrapped logic is returned as is, with no accounting lookups.
	/// </summary>
	public virtual async Task<CompanyViewModel> GetCompany<CompanyViewModel>(TKey id, CancellationToken cancellationToken)
			where CompanyViewModel : class, ICompanyViewModel<TKey>, new()
	{
		var model = await BaseCompanyLogic.GetCompany<CompanyViewModel>(id, cancellationToken);
		if (model is not null)
		{
			// View models without the accounting interface come back exactly as the wrapped logic
			// built them.
			if (model is IAccountingCompanyViewModel<TKey> company)
			{
				// If no row matches the stored ID, the description is left at whatever value the
				// view model already held.
				var paymentTerm = await db.PaymentTerm.FirstOrDefaultAsync(a => a.IDPaymentTerm.Equals(company.PaymentTermID), cancellationToken);

				if (paymentTerm is not null)
					company.PaymentTermDescription = paymentTerm.Description;

				// The name is the first and last name joined by one space, so "A" and "B" give "A
				// B".
				var salesRep = await db.SalesRep.FirstOrDefaultAsync(a => a.IDSalesRep.Equals(company.SalesRepID), cancellationToken);
				if (salesRep is not null)
					company.SalesRepresentativeName = $"{salesRep.FirstName} {salesRep.LastName}";


				var header = await db.GLDistributionHeader.FirstOrDefaultAsync(a => a.IDGLDistributionHeader.Equals(company.GLDistributionHeaderID), cancellationToken);
				if (header is not null)
					company.GLDistributionDescription = header.Description;


				// These six figures are keyed by the model's IDCompany, not the id argument, and
				// are set on every enriched model, whether or not the lookups above found rows.
				company.OpenPurchaseOrders = this.AccountingLogic.GetOpenPurchaseOrders(company.IDCompany);

				company.OpenSalesOrders = this.AccountingLogic.GetOpenSalesOrders(company.IDCompany);

				company.YTDPurchases = this.AccountingLogic.GetYTDPurchases(company.IDCompany);
				company.YTDSales = this.AccountingLogic.GetYTDSales(company.IDCompany);

				company.PurchaseBalance = this.AccountingLogic.GetSupplierBalance(company.IDCompany);

				company.SalesBalance = this.AccountingLogic.GetCustomerBalance(company.IDCompany);
			}
		}

		return model;
	}

	public virtual CompanyViewModel NewCompany<CompanyViewModel>()
			where CompanyViewModel : class, ICompany<TKey>, new()
	{
		return BaseCompanyLogic.NewCompany<CompanyViewModel>();
	}

	public virtual Task<ICompany<TKey>> SaveCompany(ICompany<TKey> vm)
	{
		return BaseCompanyLogic.SaveCompany(vm);
	}

	public virtual ModelStateTracker ValidateCompany(ICompany<TKey> company)
	{
		return BaseCompanyLogic.ValidateCompany(company);
	}
}
