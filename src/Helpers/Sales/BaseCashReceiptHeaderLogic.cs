/*
 * Records and maintains cash receipt headers in the accounting database: it builds a new header
 * with default values, adds a receipt with its per-invoice details, loads one for display, saves
 * edits and voids. Adding saves the header first, then creates detail rows, applies amounts to AR
 * headers, books any unapplied remainder on account, and calls
 * BaseAccountingLogic.CashReceiptHeaderGLPost. Voiding calls the same posting with true instead of
 * false. Status changes are saved only when posting returns "Posted". All methods share the one
 * injected context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels;
using Talrenia.Accounting.ViewModels.ARHeader;
using Talrenia.Common.EFCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;
using Talrenia.Company.Data;

namespace Talrenia.Accounting.Helpers.Sales
{
	public abstract class BaseCashReceiptHeaderLogic<TKey> where TKey : struct, IEquatable<TKey>
	{
		private readonly IAccountingDbContext<TKey> db;
		public readonly BaseAccountingLogic<TKey> BaseAccountingLogic;
		private readonly Common.Helpers.ILogger Logger;

		public BaseCashReceiptHeaderLogic(IAccountingDbContext<TKey> db, BaseAccountingLogic<TKey> baseAccountingLogic, Common.Helpers.ILogger logger)
		{
			this.db = db;
			this.BaseAccountingLogic = baseAccountingLogic;
			this.Logger = logger;
		}

		public virtual CashReceiptHeaderViewModel NewCashReceiptHeader<CashReceiptHeaderViewModel>() where CashReceiptHeaderViewModel : ICashReceiptHeaderViewModel<TKey>, new()
		{
			CashReceiptHeaderViewModel vm = new CashReceiptHeaderViewModel();
			vm.ReceiptDate = DateTime.Today;
			// With no default cash account this falls back to default(TKey), so the two lookups
			// below find a row only if one has that key.
			vm.GLAccountID = db.ApplicationDefault.Select(a => a.ARCashGLAccountID).FirstOrDefault() ?? default(TKey);
			vm.GLAccountNumber = db.GLAccount.Where(p => p.IDGLAccount.Equals(vm.GLAccountID)).Select(x => x.AccountNumber).FirstOrDefault();
			vm.Description = db.GLAccount.Where(a => a.IDGLAccount.Equals(vm.GLAccountID)).Select(a => a.Description).FirstOrDefault();
			return vm;
		}

		public virtual async Task<Tuple<TKey, string>> AddCashReceiptHeader(ICashReceiptHeaderViewModel<TKey> vm, List<IARHeaderViewModel<TKey>> gridOpenInvoices)
		{
			// Sums every row, including zero ones, for the on-account check below; e.g. a receipt
			// of 500 applied 300 and 150 leaves 50 on account.
			decimal totalApplied = gridOpenInvoices.Sum(a => a.AppliedAmount);

			//Creating Cash Receipt Header
			var ch = db.CashReceiptHeader.New();
			vm.ReflectionCopy(ch);
			db.CashReceiptHeader.Add(ch);
			// Saved before the details so each detail and the returned chID get the header's
			// stored key.
			await db.SaveChangesAsync();
			TKey chID = ch.IDCashReceiptHeader;

			//Creating Cash Receipt Details and updating AR Invoice
			foreach (var openInvoice in gridOpenInvoices)
			{
				// Rows with zero applied amount are skipped even when they carry a discount.
				if (openInvoice.AppliedAmount != 0)
				{
					var cd = db.CashReceiptDetail.New();

					cd.CashReceiptHeaderID = ch.IDCashReceiptHeader;
					cd.Amount = openInvoice.AppliedAmount;
					cd.Discount = openInvoice.DiscountAmount;
					cd.RecordID = openInvoice.IDARHeader;
					// Any other AR type leaves the detail type as New() set it.
					if (openInvoice.ARHeaderTypeSys == "Invoice" || openInvoice.ARHeaderTypeSys == "Finance Charge") cd.CashReceiptDetailTypeSys = "Sales Invoice";
					else if (openInvoice.ARHeaderTypeSys == "Credit Memo") cd.CashReceiptDetailTypeSys = "Credit Memo";

					db.CashReceiptDetail.Add(cd);

					//Updateing AR Invoice
					IARHeader<TKey> inv = db.ARHeader.Find(openInvoice.IDARHeader);
					if (inv != null)
					{
						inv.AppliedAmount += openInvoice.AppliedAmount;
						inv.DiscountAmount += openInvoice.DiscountAmount;

						// Example: total 1000, applied 980, discount 20 gives 1000 <= 1000, so the
						// invoice is marked Complete. Status is never set back here.
						if (inv.TotalAmount <= (inv.AppliedAmount + inv.DiscountAmount))
						{
							inv.ARHeaderStatusSys = "Complete";
						}
					}
				}
			}

			//Partial Payment via On Account
			if (vm.Amount > totalApplied)
			{
				ICashReceiptDetail<TKey> cd = db.CashReceiptDetail.New();

				cd.CashReceiptHeaderID = ch.IDCashReceiptHeader;
				// The remainder uses ch.Amount, copied from vm, while the test above reads
				// vm.Amount.
				cd.Amount = ch.Amount - totalApplied;
				cd.CashReceiptDetailTypeSys = "On Account";

				db.CashReceiptDetail.Add(cd);
			}

			await db.SaveChangesAsync();

			// Posting runs only after details and invoice updates are saved. Any result other than
			// "Posted" leaves the header status as copied and is returned to the caller.
			var result = this.BaseAccountingLogic.CashReceiptHeaderGLPost(ch.IDCashReceiptHeader, false);
			if (result == "Posted")
			{
				ch.CashReceiptHeaderStatusSys = "Accepted";
				await db.SaveChangesAsync();
			}

			return new Tuple<TKey, string>(chID, result);
		}

		public virtual async Task<CashReceiptHeaderViewModel> GetCashReceiptHeader<CashReceiptHeaderViewModel>(TKey IDCashReceiptHeader) where CashReceiptHeaderViewModel : class, ICashReceiptHeaderViewModel<TKey>, new()
		{
			var vm = new CashReceiptHeaderViewModel();

			ICashReceiptHeader<TKey> model = await db.CashReceiptHeader.Where(a => a.IDCashReceiptHeader.Equals(IDCashReceiptHeader)).FirstOrDefaultAsync();
			if (model != null)
			{
				model.ReflectionCopy(vm);

				// A missing company leaves all the BillTo fields null.
				ICompany<TKey> company = db.Company.Where(c => c.IDCompany.Equals(vm.BillToCompanyID)).FirstOrDefault();
				vm.BillTo = company?.CompanyNumber;
				vm.BillToName = company?.CompanyName;
				vm.BillToAddress1 = company?.Address1;
				vm.BillToAddress2 = company?.Address2;
				vm.BillToCity = company?.City;
				vm.BillToState = company?.State;
				vm.BillToZipCode = company?.ZipCode;

				vm.BankStatus = vm.Reconciled ? "Cleared" : "Open";
				vm.GLAccountNumber = db.GLAccount.Where(p => p.IDGLAccount.Equals(vm.GLAccountID)).Select(x => x.AccountNumber).FirstOrDefault();
				vm.Description = db.GLAccount.Where(a => a.IDGLAccount.Equals(vm.GLAccountID)).Select(a => a.Description).FirstOrDefault();
				return vm;
			}

			// Null means no header has that ID.
			return null;
		}

		public virtual async Task<bool> SaveCashReceiptHeader(ICashReceiptHeaderViewModel<TKey> vm)
		{
			ICashReceiptHeader<TKey> model = await db.CashReceiptHeader.Where(a => a.IDCashReceiptHeader.Equals(vm.IDCashReceiptHeader)).FirstOrDefaultAsync();

			if (model != null)
			{
				// Every matching property of the view model overwrites the stored header. A
				// concurrency conflict on save returns false.
				vm.ReflectionCopy(model);

				try
				{
					await this.db.SaveChangesAsync();
				}
				catch (DbUpdateConcurrencyException)
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		public virtual async Task<string> VoidCashReceiptHeader(TKey? id)
		{
			var ch = await db.CashReceiptHeader.Where(a => a.IDCashReceiptHeader.Equals(id)).FirstOrDefaultAsync();
			if (ch != null)
			{
				var result = this.BaseAccountingLogic.CashReceiptHeaderGLPost(ch.IDCashReceiptHeader, true);

				if (result == "Posted")
				{
					ch.CashReceiptHeaderStatusSys = "Void";
					// Reconciled true makes GetCashReceiptHeader report BankStatus "Cleared".
					ch.Reconciled = true;
					await this.db.SaveChangesAsync();
					return "Posted";

				}
				else
				{
					return result;
				}
			}
			else
			{
				// "ERROR" marks a missing header. Posting failures return posting's own result
				// instead.
				return "ERROR";
			}
		}
	}
}
