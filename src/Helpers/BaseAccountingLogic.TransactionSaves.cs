/*
 * Saves general-ledger, receivable, payable, cash payment and cash receipt documents together with
 * their lines, and adjusts item quantities when purchase or sales receipts are posted or reversed.
 * Each document save opens a TransactionScope, checks the date with ValidLockedYear, saves the
 * header through Service and the lines through DetailService, then calls ChangeStatus. It
 * completes the scope only as its last step, so an exception or an early return leaves the work
 * uncommitted; exceptions come back as a failed PostResponse carrying the parsed message. The
 * receivable and payable saves recompute header totals from the stored lines after writing them.
 * The receipt methods send each line through AdjustInventory, which splits kits into components
 * and otherwise updates one item location row directly in the database.
 */
using Microsoft.EntityFrameworkCore;
using NPOI.SS.Formula.Functions;
using System.Transactions;
using Talrenia.Accounting.Logic.Contracts;
using Talrenia.Accounting.Logic.Models;
using Talrenia.Accounting.ViewModels.ARHeader;
using Talrenia.Accounting.ViewModels.GLHeader;
using Talrenia.Accounting.ViewModels.POHeader;
using Talrenia.Accounting.ViewModels.SOHeader;
using Talrenia.Common;
using Talrenia.Common.Global;
using Talrenia.Common.Logic;
using Talrenia.Common.Models;
using Talrenia.Company.Logic.Contracts;
using Talrenia.Workflow;

namespace Talrenia.Accounting.Helpers;

public abstract partial class BaseAccountingLogic<TKey> where TKey : struct, IEquatable<TKey>
{
    /// <summary>
    /// Saves a general-ledger header and its lines in one transaction. It returns a failed response
    /// before any write when the header is null, total credits differ from total debits, the date
    /// is locked, the location fails validation, or the first line has no account number. On
    /// success it returns the header's key, code, type, status and module code in Object1 to
    /// Object5.
    /// </summary>
    public PostResponse<TKey, string, string, string, string, string> Save(
        GLHeaderViewModel<TKey> glheader,
        List<GLDetailViewModelWrapper<TKey>> detailList
    )
    {
        if (glheader is null)
        {
            return new PostResponse<TKey, string, string, string, string, string>
            {
                Success = false,
                Message = "Request payload is empty"
            };
        }

        // Totals are compared, not single lines: credits of 100 and 50 against one debit of 150
        // pass. An empty list sums to 0 on both sides and passes here, then stops at the account
        // check below. A null list throws here, outside the try, so it is not turned into a
        // response.
        if (detailList.Sum(d => d.Credit) != detailList.Sum(d => d.Debit))
        {
            return new PostResponse<TKey, string, string, string, string, string>
            {
                Success = false,
                Message = "Debit amount and Credit amount must be equals"
            };
        }

        // A key still equal to default(TKey) means the header has never been saved; this flag
        // picks insert or update for both the header and its lines.
        var isNew = glheader.IDGLHeader.Equals(default);
        // A non-null result is already a complete failure response and is returned as it is;
        // nothing has been written yet at this point.
        var validLocked = ValidLockedYear(glheader.AccountingDate, isNew);
        if (validLocked is not null)
        {
            return validLocked;
        }

        // ValidateLocation signals a problem by returning a response with HasChanges set, and that
        // response goes back to the caller unchanged.
        var response = this.ValidateLocation(glheader.IDLocation);
        if (response.HasChanges)
        {
            return response;
        }

        // From here the same object becomes the success result, so HasChanges is set to true
        // before the fields are filled in.
        response.HasChanges = true;

        // Only the first line's account number is checked here. An empty list also gives null, and
        // in this branch the interpolated value is null, so the message shows only its fixed text.
        var firstAccount = detailList.Select(v => v.GLAccountNumber).FirstOrDefault();
        if (firstAccount is null)
        {
            return new PostResponse<TKey, string, string, string, string, string>
            {
                Success = false,
                Message = $"{firstAccount} is not a valid Account Number"
            };
        }

        try
        {
            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction flow across
            // awaits. Work that enlists in it is kept only if scope.Complete runs before the using
            // block ends.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The header is saved before the lines, and each line is then pointed at this same
                // header object.
                this.Service.SaveModel(glheader, user: this.HttpUser, isNew: isNew);
                detailList.ForEach(m => m.GLHeader = glheader);
                foreach(var detail in detailList)
                {
                    // A line that already carries an account key keeps it; only lines whose key
                    // equals default(TKey) are resolved from their account number.
                    if (false == detail.IDGLAccount.Equals(default))
                    {
                        continue;
                    }
                    // The lookup is limited to the header's company and matches the full account
                    // number. If nothing matches, account is null and the next line throws; the
                    // catch turns that into a failed response, and the uncompleted scope discards
                    // the header save.
                    var account = this.Context.GLAccount
                                .Where(g => g.IDCompany == glheader.IDCompany &&
                                g.FullNumber == detail.GLAccountNumber)
                            .Select(g => new { g.IDGLAccount, g.AccountDescription, g.AccountName })
                            .FirstOrDefault();

                    detail.IDGLAccount = account.IDGLAccount;
                    detail.GLAccountDescription = account.AccountDescription;
                    detail.GLAccountName = account.AccountName;
                }
                // Select is deferred, so MapToViewModel runs while SaveModelList enumerates the
                // sequence, after every line has its account fields set by the loop above.
                var details = detailList.Select(v => v.MapToViewModel());
                // The lines of a new header are new rows too, so they are inserted.
                this.DetailService.SaveModelList(details, this.HttpUser, existsTable: !isNew);

                // The status change runs only after the lines have been stored.
                this.Service.ChangeStatus(glheader, user: this.HttpUser);

                if (isNew)
                {
                    // Only a new header is reloaded before its fields are copied into the
                    // response.
                    this.Service.ReloadModel(glheader);
                }

                response.Object1 = glheader.IDGLHeader;
                response.Object2 = glheader.Code;
                response.Object3 = glheader.HeaderTypeSys;
                response.Object4 = glheader.HeaderStatusSys;
                response.Object5 = glheader.ModuleCode;
                response.Success = true;
                // Complete is the last step. Any exception thrown earlier skips it, and disposing
                // the scope then rolls the work back.
                scope.Complete();
            }
        }
        catch (Exception e)
        {
            // The error is reported with the operation name, the current company and the user name
            // before the failure response is built.
            this.Service.ShowError(
                e,
                "Save",
                this.HttpUser.CurrentCompany.IDCompany,
                this.HttpUser.Username
            );
            response = new PostResponse<TKey, string, string, string, string, string>
            {
                Success = false,
                Message = e.ParseError()
            };
            // When the unit of work records a failed SaveChanges, its last primary key is returned
            // in Object1 next to the failure message.
            if (this.UnitOfWork.LastSaveChangesFailed)
            {
                response.Object1 = this.UnitOfWork.LastPrimaryKey;
            }
        }

        return response;
    }



    /// <summary>
    /// Recomputes a receivable header's subtotal, freight, taxes and grand total from its lines.
    /// The header and lines are loaded with query filters ignored, so every line in ARDetails
    /// counts. It throws when no header has the key, and it only changes the tracked entity without
    /// calling SaveChanges itself.
    /// </summary>
    public void UpdateHeaderARTotal(TKey idARHeader)
    {
        var header = this.DbContext.ARHeader
            .IgnoreQueryFilters()
            .Include(ar => ar.ARDetails)
            .FirstOrDefault(ar => ar.IDARHeader.Equals(idARHeader))
            ?? throw new Exception("Header not found");

        // IsSales is true only for the type "Sales Return". It turns on the sales-order freight
        // check below and decides the sign of TotalTax.
        var IsSales = header.HeaderTypeSys == "Sales Return";

        var details = header.ARDetails;

        header.SubTotal = details.Sum(a => a.UnitCost * a.Quantity);

        // Freight uses DiscountedPrice, not UnitCost, and only on lines typed "Freight"; with no
        // such line it is 0. For example, one freight line of 1 × 25 gives 25.
        var freight = details.Any(a => a.ARDetailTypeSys == "Freight") ? details.Where(a => a.ARDetailTypeSys == "Freight").Sum(a => a.DiscountedPrice * a.Quantity) : 0;

        header.Tax3Total = 0;
        header.Tax2Total = 0;

        if (IsSales)
        {
            // The order linked through IDSalesOrder is read with query filters ignored. If it is
            // not found, freight stays as computed above.
            var creditMemoFull = this.DbContext.SOHeader.IgnoreQueryFilters().FirstOrDefault(s => s.IDSOHeader.Equals(header.IDSalesOrder));
            if (creditMemoFull is not null)
            {
                // Applies only when the order has no second or third tax. Then, if subtotal plus
                // freight differs from the absolute order total, freight is dropped: subtotal 100,
                // freight 10 and order total -100 give 110 against 100, so freight becomes 0.
                if (creditMemoFull.Tax3Amount == 0 && creditMemoFull.Tax2Amount == 0)
                {
                    if ((header.SubTotal + freight) != Math.Abs(creditMemoFull.GrandTotal))
                    {
                        freight = 0;
                    }

                    header.Tax3Total = creditMemoFull.Tax3Amount;
                    header.Tax2Total = creditMemoFull.Tax2Amount;
                }
            }
        }
        // Stored after the possible drop above, so FreightTotal matches the freight used for tax
        // further down.
        header.FreightTotal = freight;

        // Each base is the sum of Quantity × DiscountedPrice over the non-exempt lines of the
        // first group. All lines here come from one header, so this is the taxable base for the
        // whole header. It is 0 when every line is exempt or there are no lines.
        var groupTax1 = details.Where(r => r.TaxExempt == false).GroupBy(r => r.ARHeaderID).Select(g => g.Sum(a => a.Quantity * a.DiscountedPrice)).FirstOrDefault();
        var groupTax2 = details.Where(r => r.TaxExempt == false).GroupBy(r => r.ARHeaderID).Select(g => g.Sum(a => a.Quantity * a.DiscountedPrice)).FirstOrDefault();
        var groupTax3 = details.Where(r => r.TaxExempt == false).GroupBy(r => r.ARHeaderID).Select(g => g.Sum(a => a.Quantity * a.DiscountedPrice)).FirstOrDefault();


        // Each tax is its percentage times the base, divided by 100, and 0 when the base is not
        // positive. For example, a base of 200 at 8% gives 16, while a negative base from return
        // lines gives 0.
        header.Tax1Total = groupTax1 > 0 ? (header.Tax1Percentage * groupTax1) / 100 : 0;
        header.Tax2Total = groupTax2 > 0 ? (header.Tax2Percentage * groupTax2) / 100 : 0;
        header.Tax3Total = groupTax3 > 0 ? (header.Tax3Percentage * groupTax3) / 100 : 0;

        // For a sales return the three taxes are summed as they are; for every other type the sum
        // is negated, so 16 and 4 give -20.
        header.TotalTax = IsSales ? header.Tax1Total + header.Tax2Total + header.Tax3Total : (header.Tax1Total + header.Tax2Total + header.Tax3Total) * -1;


        // Freight counts as taxable when the first freight line is not exempt. With no freight
        // line, FirstOrDefault returns false.
        header.FreightTaxable = details.Where(a => a.ARDetailTypeSys == "Freight").Select(s => s.TaxExempt == false).FirstOrDefault();

        var taxFreight = header.FreightTaxable ? freight : 0;
        // Taxable freight takes the same tax percentages as the lines. For example, freight 50
        // at 8% and 2% gives 5.
        header.TaxFreight = (taxFreight * (header.Tax1Percentage + header.Tax2Percentage + header.Tax3Percentage)) / 100;

        // GrandTotal adds the three taxes and taxFreight to SubTotal. taxFreight is the freight
        // amount itself when freight is taxable and 0 otherwise, while TotalTax and TaxFreight are
        // not added. For example, subtotal 100, taxes 8 and 2, and taxable freight 50 give 160.
        header.GrandTotal = header.SubTotal + header.Tax1Total + header.Tax2Total + header.Tax3Total + taxFreight;
    }


    /// <summary>
    /// Saves a receivable header and its lines in one transaction and recomputes the header's
    /// totals. It then applies follow-up work chosen by type and status: linking sales-order lines
    /// and changing their orders' status, creating or approving consignment requests, closing a
    /// consignment through a return, updating work-in-progress inventory, and creating commissions.
    /// It returns the key, code, type, module code and status in Object1 to Object5.
    /// </summary>
    public PostResponse<TKey, string, string, string, string, string>
        SaveTransactionARHeader(
            ARHeaderViewModel<TKey> AARHeader,
            List<ARDetailViewModel<TKey>> sodetails,
            string moduleTransaction
        )
    {
        var response = new PostResponse<TKey, string, string, string, string, string>
        {
            HasChanges = false
        };
        try
        {
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Runs inside the try and the scope, so an exception from the quantity check
                // becomes a failed response and nothing is committed.
                ValidateSufficientQuantities(sodetails, AARHeader.HeaderTypeSys);
                var isNew = AARHeader.IDARHeader.Equals(default);
                // Only a "Sales Order" header links its lines back to sales-order lines further
                // down.
                var isSalesOrder = AARHeader.HeaderTypeSys == "Sales Order";

                // The lock check runs before any write. Returning here leaves the scope without
                // Complete, so nothing is committed.
                var validLocked = ValidLockedYear(AARHeader.ARDate);
                if (validLocked is not null)
                {
                    return validLocked;
                }

                this.Service.SaveModel(AARHeader, user: this.HttpUser, isNew: isNew);

                // Mapped once, so the keys that the saves assign stay on these objects for the
                // SO links below.
                var details = sodetails.Select(v => v.MapToViewModel()).ToList();

                // The header's ARDetails list holds the same mapped objects that are saved below.
                AARHeader.ARDetails = details.ToList();

                // New lines and edits to existing lines are both saved before the totals are
                // computed, so the totals count them.
                var newDetails = details.Where(e => e.IDARDetail.Equals(default)).ToList();

                if (newDetails.Any())
                {
                    // New lines are inserted. Lines that already have a key are then saved with
                    // existsTable set, so they are updated instead.
                    DetailService.SaveModelList(newDetails, this.HttpUser);
                }

                var update = details.Where(e => !e.IDARDetail.Equals(default)).ToList();
                if (update.Any())
                {
                    DetailService.SaveModelList(update, this.HttpUser, existsTable: true);
                }

                // The totals are read back from the stored lines with query filters ignored, so
                // both saves above are counted.
                this.UpdateHeaderARTotal(AARHeader.IDARHeader);

                // Called with the line-to-header selector and this header's key. For an existing
                // header the totals are not recomputed after this call.
                this.DetailService.DeactivateLogically<TKey>(d => d.ARHeaderID, AARHeader.IDARHeader, this.HttpUser);
                if (isNew)
                {
                    // A new header's totals are computed again after the deactivation, so that
                    // everything is included.
                    this.UpdateHeaderARTotal(AARHeader.IDARHeader);
                    // Only a new header is reloaded, and that happens after its second total pass.
                    this.Service.ReloadModel(AARHeader);
                }

                // A header status of "Sales" becomes "Completed" for the linked sales orders; any
                // other status passes through unchanged, so "Requested" stays "Requested".
                var status = AARHeader.StatusSys == "Sales" ? "Completed" : AARHeader.StatusSys;

                // The module transaction code is handed to ChangeStatus together with the
                // receivable header.
                this.Service.ChangeStatus(AARHeader, user: this.HttpUser, moduleTransactionSys: moduleTransaction);

                if (isSalesOrder)
                {
                    // One order key is added for each linked line, so an order with three linked
                    // lines has its status changed three times below.
                    var list = new List<TKey>();
                    foreach (var detail in details.Where(e => e.IDSODetail is not null))
                    {
                        // The cast is safe only because the filter keeps lines whose IDSODetail is
                        // not null.
                        var id = (TKey)detail.IDSODetail!;
                        // Find checks entities already tracked by the context before querying, and
                        // a sales-order line that no longer exists is skipped.
                        var sodetail = this.DbContext.SODetail.Find(id);
                        if (sodetail is null)
                        {
                            continue;
                        }
                        // IDARDetail here is the key that the detail saves assigned, because
                        // details holds the same objects that were saved.
                        sodetail.IDARDetail = detail.IDARDetail;
                        list.Add(sodetail.IDSOHeader);
                        this.DetailService.SaveModel(sodetail, this.HttpUser, existsTable: true);
                    }

                    foreach (var idsoheader in list)
                    {
                        var header = this.DbContext.SOHeader.FirstOrDefault(so => so.IDSOHeader.Equals(idsoheader));
                        if (header is null)
                        {
                            continue;
                        }

                        // Each linked order is given the mapped status computed above.
                        this.Service.ChangeStatus(header, user: this.HttpUser, strStatusSys: status);
                    }
                }

                if (AARHeader.IsConsignment)
                {
                    // The acting user's key is read from the request's user. A missing HttpContext
                    // throws a NullReferenceException here, which the catch turns into a failed
                    // response.
                    var userId = this.ContextAccessor.HttpContext!.User.GetNameIdentifierId<TKey>();

                    // "Requested" creates a consignment request and "Authorized" approves one; any
                    // other status does nothing here.
                    if (AARHeader.StatusSys == "Requested")
                    {
                        this.ConsignmentLogic.CreateConsignmentRequest(AARHeader, userId);
                    }
                    else if (AARHeader.StatusSys == "Authorized")
                    {
                        this.ConsignmentLogic.ApproveConsignmentRequest(AARHeader, userId);
                    }
                }

                // A return saved with status "Sales" closes the consignment request that names
                // this header as its credit memo.
                if (AARHeader.HeaderTypeSys == "Sales Return" &&
                    AARHeader.StatusSys == "Sales")
                {
                    var consignmentRequest = this.DbContext.Set<ConsignmentRequest<TKey>>().FirstOrDefault(c => c.CreditMemoID != null && c.CreditMemoID.Equals(AARHeader.IDARHeader));

                    if (consignmentRequest is not null)
                    {
                        // The request is marked completed with receipts, and so is its sales
                        // invoice. If the invoice is missing, the save throws and the whole
                        // transaction is discarded.
                        consignmentRequest.Status = "Completed";
                        consignmentRequest.HasReceipts = true;
                        var headerid = consignmentRequest.SalesInvoiceID;
                        var arheader = this.Context.Set<ARHeader<TKey>>()
                            .FirstOrDefault(a => a.IDARHeader.Equals(headerid))
                            ?? throw new Exception("Sales Invoice not found");

                        arheader.HasReceipts = true;
                        this.DetailService.SaveModel(consignmentRequest, this.HttpUser, existsTable: true);
                        this.Service.SaveModel(arheader, this.HttpUser, existsTable: true);
                    }
                }

                if (AARHeader.HeaderTypeSys == "Work In Progress")
                {
                    // This is not limited to the current header. For every sales order that has
                    // BOM lines, the first BOM line of each order goes to UpdateWipInventory.
                    this.DbContext.SODetail
                        .Where(s => s.DetailTypeSys == "BOM")
                        .GroupBy(s => s.IDSOHeader)
                        .Select(g => g.First())
                        .Select(s => s.IDSODetail)
                        .ForEach(s => WIPLogic.UpdateWipInventory(s));
                }

                if (AARHeader.HeaderTypeSys == "Credit Memo")
                {
                    // Commissions are created only for credit memos, after the header and its
                    // lines have been saved.
                    this.CommissionLogic.CreateCommissions(AARHeader.IDARHeader);
                }

                response.Object1 = AARHeader.IDARHeader;
                response.Object2 = AARHeader.Code;
                response.Object3 = AARHeader.HeaderTypeSys;
                response.Object4 = AARHeader.ModuleCode;
                response.Object5 = AARHeader.StatusSys;
                response.Success = true;
                scope.Complete();
            }
        }
        catch (Exception e)
        {
            this.Service.ShowError(e, "Save", this.HttpUser.CurrentCompany.IDCompany, this.HttpUser.Username);
            response = new PostResponse<TKey, string, string, string, string, string>
            {
                Success = false,
                Message = e.ParseError()
            };
            if (this.UnitOfWork.LastSaveChangesFailed)
            {
                response.Object1 = this.UnitOfWork.LastPrimaryKey;
            }
        }
        return response;
    }


    /// <summary>
    /// Saves a cash payment header, the ADC view model built from it, and its lines in one
    /// transaction. It is asynchronous only for the payment term lookup. It returns the key, code,
    /// type, status and module code in Object1 to Object5, the same order as the general-ledger
    /// save.
    /// </summary>
    public async Task<PostResponse<TKey, string, string, string, string, string>>
        SaveCashPaymentHeader(
            CashPaymentHeaderViewModel<TKey> AAPHeader,
            List<CashPaymentDetailViewModel<TKey>> sodetails,
            string moduleTransaction)
    {
        var response = new PostResponse<TKey, string, string, string, string, string>
        {
            HasChanges = false
        };
        try
        {
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The term is looked up by the header's IDPaymentTerm, and the result is null when
                // no term matches.
                var paymentTerm = await this.DbContext.PaymentTerm
                    .FirstOrDefaultAsync(p => p.IDPaymentTerm.Equals(AAPHeader.IDPaymentTerm));


                // A new payment's AccountingDate is moved forward by the term's discount days
                // before the year-lock check, so the lock applies to the shifted date; a saved one
                // already carries the shift. A missing term throws a NullReferenceException, which
                // is caught below.
                if (AAPHeader.IDCashPaymentHeader.Equals(default))
                    AAPHeader.AccountingDate = this.AddDays(AAPHeader.AccountingDate, paymentTerm.DiscountDays);

                // Deferred: the mapping runs inside SaveModelList, after the header has been
                // saved.
                var details = sodetails.Select(v => v.MapToViewModel());

                var validLocked = ValidLockedYear(AAPHeader.AccountingDate);
                if (validLocked is not null)
                {
                    return validLocked;
                }
                // isNew is checked again here, so a header whose key is still default(TKey) is
                // inserted.
                this.Service.SaveModel(AAPHeader, user: this.HttpUser, isNew: AAPHeader.IDCashPaymentHeader.Equals(default));

                // Filled from the header after SaveModel, so it copies the key the header holds at
                // that point, together with type, due date, company code, vendor and currency
                // symbol.
                AAPHeader.CashPaymentHeaderADC = new CashPaymentHeaderADCViewModel<TKey>()
                {
                    IDCashPaymentHeader = AAPHeader.IDCashPaymentHeader,
                    HeaderTypeSys = AAPHeader.HeaderTypeSys,
                    DueDate = AAPHeader.DueDate,
                    CompanyCode = AAPHeader.CompanyCode,
                    VendorName = AAPHeader.VendorName,
                    CurrencySymbol = AAPHeader.CurrencySymbol,

                };

                // All lines go through one SaveModelList call without existsTable, unlike the
                // receivable and payable saves, which split new lines from existing ones.
                this.DetailService.SaveModelList(details, this.HttpUser);

                // Called with the payment-line selector and this header's key, after the lines
                // have been saved.
                this.DetailService.DeactivateLogically<CashPaymentDetail<TKey>>(
                    d => d.CashPaymentHeaderID,
                    AAPHeader.IDCashPaymentHeader,
                    this.HttpUser
                );
                this.Service.ChangeStatus(AAPHeader, user: this.HttpUser, moduleTransactionSys: moduleTransaction);
                // Object4 carries the status and Object5 the module code, the reverse of the
                // receivable and payable saves.
                response.Object1 = AAPHeader.IDCashPaymentHeader;
                response.Object2 = AAPHeader.Code;
                response.Object3 = AAPHeader.HeaderTypeSys;
                response.Object4 = AAPHeader.StatusSys;
                response.Object5 = AAPHeader.ModuleCode;

                response.Success = true;
                scope.Complete();
            }
        }
        catch (Exception e)
        {
            this.Service.ShowError(e, "Save", this.HttpUser.CurrentCompany.IDCompany, this.HttpUser.Username);
            response = new PostResponse<TKey, string, string, string, string, string>
            {
                Success = false,
                Message = e.ParseError()
            };
            if (this.UnitOfWork.LastSaveChangesFailed)
            {
                response.Object1 = this.UnitOfWork.LastPrimaryKey;
            }
        }
        return response;
    }

    /// <summary>
    /// Saves a cash receipt header, its ADC view model and its lines in one transaction. The flow
    /// is the cash payment save without the payment-term date shift, so AccountingDate is checked
    /// as it is given. It returns the key, code, type, status and module code in Object1 to
    /// Object5.
    /// </summary>
    public PostResponse<TKey, string, string, string, string, string>
        SaveCashReceiptHeader(
            CashReceiptHeaderViewModel<TKey> AAPHeader,
            List<CashReceiptDetailViewModel<TKey>> sodetails,
            string moduleTransaction)
    {
        var response = new PostResponse<TKey, string, string, string, string, string>
        {
            HasChanges = false
        };
        try
        {
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Deferred, so the lines are mapped only when SaveModelList enumerates them after
                // the header save.
                var details = sodetails.Select(v => v.MapToViewModel());

                // Returning here leaves the scope without Complete, so nothing is committed.
                var validLocked = ValidLockedYear(AAPHeader.AccountingDate);
                if (validLocked is not null)
                {
                    return validLocked;
                }
                this.Service.SaveModel(AAPHeader, user: this.HttpUser, isNew: AAPHeader.IDCashReceiptHeader.Equals(default));

                // Copies the key, type, due date, company code, currency symbol and customer name
                // from the header as it stands after SaveModel.
                AAPHeader.CashReceiptHeaderADC = new CashReceiptHeaderADCViewModel<TKey>()
                {
                    IDCashReceiptHeader = AAPHeader.IDCashReceiptHeader,
                    HeaderTypeSys = AAPHeader.HeaderTypeSys,
                    DueDate = AAPHeader.DueDate,
                    CompanyCode = AAPHeader.CompanyCode,
                    CurrencySymbol = AAPHeader.CurrencySymbol,
                    CustomerName = AAPHeader.CustomerName,
                };

                // New and existing lines go through one call without existsTable.
                this.DetailService.SaveModelList(details, this.HttpUser);

                this.DetailService.DeactivateLogically<CashReceiptDetail<TKey>>(
                    d => d.CashReceiptHeaderID,
                    AAPHeader.IDCashReceiptHeader,
                    this.HttpUser
                );
                this.Service.ChangeStatus(AAPHeader, user: this.HttpUser, moduleTransactionSys: moduleTransaction);
                response.Object1 = AAPHeader.IDCashReceiptHeader;
                response.Object2 = AAPHeader.Code;
                response.Object3 = AAPHeader.HeaderTypeSys;
                response.Object4 = AAPHeader.StatusSys;
                response.Object5 = AAPHeader.ModuleCode;

                response.Success = true;
                scope.Complete();
            }
        }
        catch (Exception e)
        {
            this.Service.ShowError(e, "Save", this.HttpUser.CurrentCompany.IDCompany, this.HttpUser.Username);
            response = new PostResponse<TKey, string, string, string, string, string>
            {
                Success = false,
                Message = e.ParseError()
            };
            if (this.UnitOfWork.LastSaveChangesFailed)
            {
                response.Object1 = this.UnitOfWork.LastPrimaryKey;
            }
        }
        return response;
    }



    /// <summary>
    /// Recomputes a payable header's subtotal, freight and grand total from its lines, loaded with
    /// query filters ignored. It throws when the key matches no header and does not call
    /// SaveChanges.
    /// </summary>
    private void UpdateHeaderAPTotal(TKey idAPHeader)
    {
        var header = this.DbContext.APHeader
            .IgnoreQueryFilters()
            .Include(ar => ar.APDetails)
            .Where(ar => ar.IDAPHeader.Equals(idAPHeader))
            .FirstOrDefault();
        // The discard only serves the throw; header is non-null from here on.
        _ = header ?? throw new Exception("Header not found");

        var details = header.APDetails;

        // SubTotal is UnitCost times Quantity over all lines, freight lines included, so 2 × 15
        // plus 1 × 5 gives 35.
        header.SubTotal = details.Sum(a => a.UnitCost * a.Quantity);


        // For payables the second and third taxes are always 0.
        header.Tax3Total = 0;
        header.Tax2Total = 0;
        // Freight is taken from lines typed "Freight" using UnitCost, and it is 0 when there are
        // none.
        header.FreightTotal = details.Any(a => a.APDetailTypeSys == "Freight") ? details.Where(a => a.APDetailTypeSys == "Freight").Sum(a => a.UnitCost * a.Quantity) : 0;

        // Tax1Total is the sum of each line's TaxableTotal, taken as given rather than computed
        // from a percentage here.
        header.Tax1Total = details.Sum(a => a.TaxableTotal);
        // With the other two taxes at 0 this is SubTotal plus Tax1Total, for example 35 + 2.8 =
        // 37.8. Freight is already part of SubTotal.
        header.GrandTotal = header.SubTotal + header.Tax1Total + header.Tax2Total + header.Tax3Total;
    }


    /// <summary>
    /// Saves a payable header and its lines in one transaction, recomputes the totals, and for
    /// "Work In Progress" updates work-in-progress inventory. It returns the key, code, type,
    /// module code and status in Object1 to Object5.
    /// </summary>
    public PostResponse<TKey, string, string, string, string, string>
        SaveTransactionAPHeader(
            APHeaderViewModel<TKey> AAPHeader,
            List<APDetailViewModel<TKey>> sodetails,
            string moduleTransaction
        )
    {
        var response = new PostResponse<TKey, string, string, string, string, string>
        {
            HasChanges = false
        };
        try
        {
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Runs inside the try and the scope, so an exception from the quantity check
                // becomes a failed response.
                ValidateSufficientQuantities(sodetails, AAPHeader.HeaderTypeSys);
                var isNew = AAPHeader.IDAPHeader.Equals(default);
                // The header is saved before the lock check below. A locked date still returns a
                // failure, and the uncompleted scope keeps this write from being committed.
                this.Service.SaveModel(AAPHeader,
                    user: this.HttpUser,
                    isNew: isNew
                );

                // The term is looked up by IDTerm. With no match it is null, and a new header then
                // throws at DiscountDays; the catch below turns that into a failed response.
                var paymentTerm = this.DbContext.PaymentTerm.Where(p => p.IDPaymentTerm.Equals(AAPHeader.IDTerm)).FirstOrDefault();


                // The date shift happens after SaveModel, so the stored APDate does not include
                // the discount days unless a later save writes it. Only a new header is shifted,
                // so saving it again does not add the days once more.
                if (isNew)
                    AAPHeader.APDate = this.AddDays(AAPHeader.APDate, paymentTerm.DiscountDays);

                // Deferred: every enumeration of details runs MapToViewModel again.
                var details = sodetails.Select(v => v.MapToViewModel());

                // The lock is checked against the shifted APDate.
                var validLocked = ValidLockedYear(AAPHeader.APDate);
                if (validLocked is not null)
                {
                    return validLocked;
                }
                // Because details is deferred, the two filters below map the lines again, so
                // APDetails does not hold the same objects as newDetails and update.
                AAPHeader.APDetails = details.ToList();

                var newDetails = details.Where(e => e.IDAPDetail.Equals(default)).ToList();

                if (newDetails.Any())
                {
                    // New lines are inserted; lines that already have a key are saved next with
                    // existsTable set, so they are updated.
                    DetailService.SaveModelList(newDetails, this.HttpUser);
                }

                var update = details.Where(e => !e.IDAPDetail.Equals(default)).ToList();
                if (update.Any())
                {
                    DetailService.SaveModelList(update, this.HttpUser, existsTable: true);
                }

                // Computed after both saves, so edits to existing lines are counted.
                this.UpdateHeaderAPTotal(AAPHeader.IDAPHeader);

                // Called with the payable-line selector and this header's key, after the totals
                // pass.
                this.DetailService.DeactivateLogically<TKey>(d => d.APHeaderID, AAPHeader.IDAPHeader, this.HttpUser);
                this.Service.ChangeStatus(AAPHeader, user: this.HttpUser, moduleTransactionSys: moduleTransaction);

                // Not limited to this header: the first BOM line of every sales order with BOM
                // lines is passed to UpdateWipInventory.
                if (AAPHeader.HeaderTypeSys == "Work In Progress")
                {
                    this.DbContext.SODetail
                        .Where(s => s.DetailTypeSys == "BOM")
                        .GroupBy(s => s.IDSOHeader)
                        .Select(g => g.First())
                        .Select(s => s.IDSODetail)
                        .ForEach(s => WIPLogic.UpdateWipInventory(s));
                }


                response.Object1 = AAPHeader.IDAPHeader;
                response.Object2 = AAPHeader.Code;
                response.Object3 = AAPHeader.HeaderTypeSys;
                // Object4 carries the module code and Object5 the status, the same order as the
                // receivable save.
                response.Object4 = AAPHeader.ModuleCode;
                response.Object5 = AAPHeader.StatusSys;
                response.Success = true;
                scope.Complete();
            }
        }
        catch (Exception e)
        {
            this.Service.ShowError(e, "Save", this.HttpUser.CurrentCompany.IDCompany, this.HttpUser.Username);
            response = new PostResponse<TKey, string, string, string, string, string>
            {
                Success = false,
                Message = e.ParseError()
            };
            if (this.UnitOfWork.LastSaveChangesFailed)
            {
                response.Object1 = this.UnitOfWork.LastPrimaryKey;
            }
        }
        return response;
    }



    /// <summary>
    /// Applies signed changes to an item's on-hand, committed and on-order quantities. For an
    /// inventory kit each change is multiplied by the component's ComponentQty and applied to that
    /// component with no location, recursively. For example, on hand +3 with a component quantity
    /// of 2 gives +6. Any other item has one location row updated directly, along with its
    /// current-month history, then item master quantities and workflow status are refreshed.
    /// </summary>
    public void AdjustInventory(
        TKey itemMasterID,
        TKey? itemLocationID,
        decimal onHandAdjust,
        decimal committedAdjust,
        decimal onOrderAdjust
    )
    {
        var item = this.GetItemMasterById(itemMasterID);
        // A kit that is not an inventory item, or any non-kit item, takes the location path. A kit
        // with no components changes nothing.
        if (
            item is IItemMasterConsignment<TKey> iconsigment &&
            iconsigment.IsKit &&
            item.IsInventory
        )
        {
            var components = this.DbContext.ItemKit
                .Where(x => x.IDItemMaster.Equals(item.IDItemMaster))
                .ToList();

            if (components.Any())
            {
                foreach (var component in components)
                {
                    AdjustInventory(
                        component.IDCompItemMaster,
                        null,
                        component.ComponentQty * onHandAdjust,
                        component.ComponentQty * committedAdjust,
                        component.ComponentQty * onOrderAdjust);
                }
            }
        }
        else
        {
            // With a null location any row of the item matches and the first one found is used;
            // with a key the row must match it too. When no row matches, nothing is changed at
            // all.
            var itemLocation = this.DbContext.ItemLocation.FirstOrDefault(i =>
                i.IDItemMaster.Equals(itemMasterID)
                && (i.IDItemLocation.Equals(itemLocationID) || itemLocationID == null)
            );
            if (itemLocation is not null)
            {
                // The found key replaces a null argument, so the updates below touch exactly that
                // one row.
                itemLocationID = itemLocation.IDItemLocation;
                var stdCost = itemLocation.StandardCost;
                // ExecuteUpdate issues a single UPDATE straight to the database without going
                // through tracked entities. For example, OnHand 10 with onHandAdjust -4 becomes 6.
                this.DbContext.ItemLocation
                    .Where(i =>
                        i.IDItemMaster.Equals(itemMasterID)
                        && i.IDItemLocation.Equals(itemLocationID)
                    )
                    .ExecuteUpdate(i =>
                        i.SetProperty(i => i.OnHand, i => i.OnHand + onHandAdjust)
                            .SetProperty(i => i.Committed, i => i.Committed + committedAdjust)
                            .SetProperty(i => i.OnOrder, i => i.OnOrder + onOrderAdjust)
                    );
                // Both bounds are the current accounting month, so only that month's history row
                // for the location has its ending quantity moved by the on-hand change.
                this.DbContext.LocationHistory.Where(l =>
                    l.IDItemLocation.Equals(itemLocationID) && l.Month >= this.DbContext.GetCurrentAccountingMonth() && l.Month <= this.DbContext.GetCurrentAccountingMonth()
                )
                    .ExecuteUpdate(
                        d => d.SetProperty(l => l.EndingQty, l => l.EndingQty + onHandAdjust)
                    );

                // The item master totals are refreshed only after the location row has been
                // changed.
                this.UpdateItemMasterQuantities(itemMasterID);

                this.WorkflowLogic.UpdateStatusRule(itemMasterID, true);

                // SaveChanges writes changes made to tracked entities; the ExecuteUpdate calls
                // above have already run on their own.
                this.DbContext.SaveChanges();
            }
        }

    }



    /// <summary>
    /// Posts purchase-order receipt lines to inventory, then refreshes the order's receipt status
    /// and lists the related documents in Object2. Increase adds the quantity to on hand and takes
    /// it off on order, while Decrease does the reverse. There is no try or TransactionScope here,
    /// so exceptions reach the caller; any response that is returned has Success set to true.
    /// </summary>
    public PostResponse<TKey, string, string, string, string, string>
        SavePOReceipts<TPOReceiptViewModel>(
            List<TPOReceiptViewModel> receipts,
            OnHandModifyType onHandModify,
            string moduleTransaction
        )
        where TPOReceiptViewModel : IPOReceiptViewModel<TKey>
    {
        // Shared across loop passes, but each non-kit line sets it again from its own lookup.
        TKey? ItemLocationID = default;
        // Starts from the first receipt's order and is replaced by each non-kit line's own. An
        // empty list leaves it at its default value.
        var POHeaderID = receipts.Select(e => e.POHeaderID).FirstOrDefault();

        foreach (var detail in receipts)
        {
            var item = this.GetItemMasterById(detail.ItemMasterID);
            if (
                item is IItemMasterConsignment<TKey> iconsigment
                && iconsigment.IsKit
                && item.IsInventory
            )
            {
                var components = this.DbContext.ItemKit
                    .Where(x => x.IDItemMaster.Equals(item.IDItemMaster))
                    .ToList();

                if (components.Any())
                {
                    // For example, quantity 5 with Increase gives on hand +5 and on order -5; each
                    // component then gets those values times its ComponentQty.
                    decimal onOrderAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity * -1 : detail.Quantity;
                    decimal onHandAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity : detail.Quantity * -1;

                    foreach (var component in components)
                    {
                        this.AdjustInventory(
                            component.IDCompItemMaster,
                            null,
                            component.ComponentQty * onHandAdjust,
                            0,
                            component.ComponentQty * onOrderAdjust);
                    }
                }
            }
            else
            {
                POHeaderID = detail.POHeaderID;
                // Store, bin, lot and serial must all match, where a null column also matches an
                // empty string on the receipt. With no match the key is null, and AdjustInventory
                // falls back to any location of the item.
                ItemLocationID = this.DbContext.ItemLocation.Where(i =>
                    i.IDItemMaster.Equals(detail.ItemMasterID)
                    && (i.Store == detail.Store || i.Store == null && detail.Store == String.Empty)
                    && (i.Bin == detail.Bin || i.Bin == null && detail.Bin == String.Empty)
                    && (i.ItemLot == detail.ItemLot || i.ItemLot == null && detail.ItemLot == String.Empty)
                    && (i.ItemSerial == detail.ItemSerial || i.ItemSerial == null && detail.ItemSerial == String.Empty)
                ).Select(i => new { i.IDItemLocation }).FirstOrDefault()?.IDItemLocation;

                decimal onOrderAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity * -1 : detail.Quantity;
                decimal onHandAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity : detail.Quantity * -1;

                this.AdjustInventory(detail.ItemMasterID, ItemLocationID, onHandAdjust, 0, onOrderAdjust);
            }
        }

        // Runs once, after every line has been adjusted, for the last order key seen.
        this.DbContext.UpdateReceiptStatus(POHeaderID);

        // Loads the header with its purchase, return, credit and adjustment lines, newest key
        // first. The result is null when the order is not found.
        var details = this.Context.POHeaders
            .Where(p => p.IDPOHeader.Equals(POHeaderID))
            .Select(p => new
            {
                p.IDPOHeader,
                PODetails = p.PODetails.Where(p => p.PODetailTypeSys == "Purchase" ||
                p.PODetailTypeSys == "Return" ||
                p.PODetailTypeSys == "Credit" ||
                p.PODetailTypeSys == "Adjustment").OrderByDescending(p => p.IDPODetail),
                IDPOHeaderReturn = this.DbContext.POHeaders.Where(pp => pp.IDPOHeader.Equals(p.IDPOHeaderOfReturn)).Select(pp => pp.Code)
            })
            .FirstOrDefault();

        // Object1 is null when the order was not found, and Object2 stays unset in that case.
        var response = new PostResponse<TKey, string, string, string, string, string>()
        {
            HasChanges = false,
            Success = true,
            Object1 = details?.IDPOHeader
        };
        if (details is not null)
        {
            // The line keys are passed as strings, and only the first status row is used.
            var status = this.DbContext.GetItemTransactionListStatus
                (
                    details.PODetails.Select(p => p.IDPODetail.ToString() ?? string.Empty),
                    new InternalTableViewModel
                    {
                        IconColor = "Primary",
                        Background = "Primary",
                        Selected = true,
                        SysCode = "PO"
                    }
                ).FirstOrDefault();
            if (status is not null)
            {
                // Transactions are fetched for the status's StartYear and EndPeriod with the APPLY
                // document type.
                var documentType = new DocumentType
                {
                    IconColor = "Primary",
                    Background = "Primary",
                    selected = true,
                    systemCode = "APPLY"
                };
                var items = this.Context.GetItemTransactionWithinYearAndPeriod(status.StartYear, status.EndPeriod, documentType);
                var documents = new List<string?>();
                foreach (var item in items)
                {
                    // Each PO transaction line adds a year/period/code/order entry, plus a second
                    // entry that may name a related order.
                    if (item.ItemTransactionType.SysCode == "PO")
                    {
                        foreach (var model in (item.PODetailItemTransactions ?? new()))
                        {
                            documents.Add($"{item.Year}/{item.Period}/{item.Code}/{model.PODetail.POHeader.Code}");
                            // Incoming orders are used only when this order is not itself a
                            // return. A return uses its source order's code instead, and otherwise
                            // the entry has no fourth part.
                            documents.Add(model.PODetail.POHeader.IDPOHeaderOfReturn is null && model.PODetail.POHeader.IncomingPOHeaders.Any()
                                ? $"{item.Year}/{item.Period}/{item.Code}/{model.PODetail.POHeader.IncomingPOHeaders.Select(i => i.Code).FirstOrDefault()}"
                            : model.PODetail.POHeader.IDPOHeaderOfReturn is not null
                                ? $"{item.Year}/{item.Period}/{item.Code}/{this.Context.POHeaders.Where(s => s.IDPOHeader.Equals(model.PODetail.POHeader.IDPOHeaderOfReturn)).Select(s => s.Code).FirstOrDefault()}"
                                : $"{item.Year}/{item.Period}/{item.Code}");

                        }
                    }
                    // PR transactions add only the year/period/code/order entry.
                    if (item.ItemTransactionType.SysCode == "PR")
                    {
                        foreach (var model in (item.PODetailItemTransactions ?? new()))
                        {
                            documents.Add($"{item.Year}/{item.Period}/{item.Code}/{model.PODetail.POHeader.Code}");
                        }
                    }
                }
                // Duplicates are removed before joining with ", ", so an entry produced by several
                // lines appears once.
                response.Object2 = string.Join(", ", documents.Distinct());
            }
        }
        return response;
    }

    /// <summary>
    /// Reverses purchase-order receipts with the signs of SavePOReceipts swapped, then refreshes
    /// the receipt status and returns a short summary in Object2. There is no try or
    /// TransactionScope, and any response that is returned has Success set to true.
    /// </summary>
    public PostResponse<TKey, string, string, string, string, string>
        ReversePOReceipts<TPOReceiptViewModel>(
            List<TPOReceiptViewModel> receipts,
            OnHandModifyType onHandModify
        )
        where TPOReceiptViewModel : IPOReceiptViewModel<TKey>
    {
        TKey? ItemLocationID = default;
        // Starts from the first receipt's order and is replaced by each non-kit line's own.
        var POHeaderID = receipts.Select(e => e.POHeaderID).FirstOrDefault();

        foreach (var detail in receipts)
        {
            var item = this.GetItemMasterById(detail.ItemMasterID);
            if (
                item is IItemMasterConsignment<TKey> iconsigment
                && iconsigment.IsKit
                && item.IsInventory
            )
            {
                var components = this.DbContext.ItemKit
                    .Where(x => x.IDItemMaster.Equals(item.IDItemMaster))
                    .ToList();

                if (components.Any())
                {
                    // For example, quantity 5 with Increase gives on hand -5 and on order +5, each
                    // multiplied by ComponentQty for a component.
                    decimal onHandAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity * -1 : detail.Quantity;
                    decimal onOrderAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity : detail.Quantity * -1;

                    foreach (var component in components)
                    {
                        this.AdjustInventory(
                            component.IDCompItemMaster,
                            null,
                            component.ComponentQty * onHandAdjust,
                            0,
                            component.ComponentQty * onOrderAdjust);
                    }
                }
            }
            else
            {
                POHeaderID = detail.POHeaderID;
                // Same location match as the save: a null column matches an empty receipt value,
                // and no match leaves a null key.
                ItemLocationID = this.DbContext.ItemLocation.Where(i =>
                    i.IDItemMaster.Equals(detail.ItemMasterID)
                    && (i.Store == detail.Store || i.Store == null && detail.Store == String.Empty)
                    && (i.Bin == detail.Bin || i.Bin == null && detail.Bin == String.Empty)
                    && (i.ItemLot == detail.ItemLot || i.ItemLot == null && detail.ItemLot == String.Empty)
                    && (i.ItemSerial == detail.ItemSerial || i.ItemSerial == null && detail.ItemSerial == String.Empty)
                ).Select(i => new { i.IDItemLocation }).FirstOrDefault()?.IDItemLocation;

                decimal onHandAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity * -1 : detail.Quantity;
                decimal onOrderAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity : detail.Quantity * -1;

                this.AdjustInventory(detail.ItemMasterID, ItemLocationID, onHandAdjust, 0, onOrderAdjust);
            }
        }

        // Runs once, after all adjustments, for the last order key seen.
        this.DbContext.UpdateReceiptStatus(POHeaderID);

        var details = this.Context.POHeaders
            .Where(p => p.IDPOHeader.Equals(POHeaderID))
            .Select(p => new
            {
                p.IDPOHeader,
                PODetails = p.PODetails.Where(p => p.PODetailTypeSys == "Purchase" ||
                p.PODetailTypeSys == "Return" ||
                p.PODetailTypeSys == "Credit" ||
                p.PODetailTypeSys == "Adjustment").OrderByDescending(p => p.IDPODetail),
                IDPOHeaderReturn = this.DbContext.POHeaders.Where(pp => pp.IDPOHeader.Equals(p.IDPOHeaderOfReturn)).Select(pp => pp.Code)
            })
            .FirstOrDefault();

        var response = new PostResponse<TKey, string, string, string, string, string>()
        {
            HasChanges = false,
            Success = true,
            Object1 = details?.IDPOHeader
        };
        if (details is not null)
        {
            // Called with the line keys only, and the result is used directly.
            var status = this.DbContext.GetItemTransactionListStatus(details.PODetails.Select(p => p.IDPODetail.ToString() ?? string.Empty));
            if (status is not null)
            {
                // Five status fields are joined with slashes, using this.Context.TGNULO as the
                // format provider.
                var summary = string.Format(this.Context.TGNULO,
                    "{0}/{1}/{2}/{3}/{4}",
                    status.IDTaxLocation,
                    status.APTotal,
                    status.POHeaderID,
                    status.IDCompany,
                    status.CreatedBy
                    );

                // Object2 joins the header key, the newest line's key and the summary with single
                // spaces.
                response.Object2 = $"{details.IDPOHeader} {details.PODetails.FirstOrDefault()?.IDPODetail} {summary}";

            }
        }

        return response;
    }

    /// <summary>
    /// Posts sales-order receipt lines to inventory. Only on hand changes, by plus the quantity for
    /// Increase and minus it for Decrease, while committed and on order are left alone. It then
    /// refreshes the order's receipt status under "SO" and lists the related documents in Object2.
    /// There is no try or TransactionScope, and any response that is returned has Success set to
    /// true.
    /// </summary>
    public PostResponse<TKey, string, string, string, string, string>
        SaveSOReceipts<TSOReceiptViewModel>(List<TSOReceiptViewModel> receipts, OnHandModifyType onHandModify, string moduleTransaction)
        where TSOReceiptViewModel : ISOReceiptViewModel<TKey>
    {
        TKey? ItemLocationID = default;
        // Starts from the first receipt's order and is replaced by each non-kit line's own.
        var SOHeaderID = receipts.Select(e => e.SOHeaderID).FirstOrDefault();
        foreach (var detail in receipts)
        {
            var item = this.GetItemMasterById(detail.ItemMasterID);
            if (
                item is IItemMasterConsignment<TKey> iconsigment
                && iconsigment.IsKit
                && item.IsInventory
            )
            {
                var components = this.DbContext.ItemKit
                    .Where(x => x.IDItemMaster.Equals(item.IDItemMaster))
                    .ToList();

                if (components.Any())
                {
                    // For example, quantity 4 with Decrease gives -4, then -8 for a component
                    // whose ComponentQty is 2.
                    decimal onHandAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity : detail.Quantity * -1;

                    foreach (var component in components)
                    {
                        this.AdjustInventory(component.IDCompItemMaster, null, component.ComponentQty * onHandAdjust, 0, 0);
                    }
                }
            }
            else
            {
                SOHeaderID = detail.SOHeaderID;
                // Store, bin, lot and serial must match, a null column also matches an empty
                // string, and no match gives a null key.
                ItemLocationID = this.DbContext.ItemLocation.Where(i =>
                    i.IDItemMaster.Equals(detail.ItemMasterID)
                    && (i.Store == detail.Store || i.Store == null && detail.Store == String.Empty)
                    && (i.Bin == detail.Bin || i.Bin == null && detail.Bin == String.Empty)
                    && (i.ItemLot == detail.ItemLot || i.ItemLot == null && detail.ItemLot == String.Empty)
                    && (i.ItemSerial == detail.ItemSerial || i.ItemSerial == null && detail.ItemSerial == String.Empty)
                ).Select(i => new { i.IDItemLocation }).FirstOrDefault()?.IDItemLocation;

                decimal onHandAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity : detail.Quantity * -1;

                this.AdjustInventory(detail.ItemMasterID, ItemLocationID, onHandAdjust, 0, 0);
            }
        }

        // The "SO" argument makes the receipt status refresh apply to the sales order.
        this.DbContext.UpdateReceiptStatus(SOHeaderID, "SO");

        // Loads all lines of the order, newest key first; the result is null when the order is not
        // found.
        var details = this.DbContext.SOHeader.Where(p => p.IDSOHeader.Equals(SOHeaderID))
            .Select(p => new
            {
                p.IDSOHeader,
                SODetails = p.SODetails.OrderByDescending(p => p.IDSODetail),
                IDSOHeaderReturn = this.DbContext.SOHeader.Where(pp => pp.IDSOHeader.Equals(p.IDSOHeaderOfReturn)).Select(pp => pp.Code)
            })
            .FirstOrDefault();

        var response = new PostResponse<TKey, string, string, string, string, string>()
        {
            HasChanges = false,
            Success = true,
            Object1 = details?.IDSOHeader
        };
        if (details is not null)
        {
            // The line keys are passed as strings filtered by the SO table entry, and only the
            // first status row is used.
            var status = this.DbContext.GetItemTransactionListStatus
                (
                    details.SODetails.Select(p => p.IDSODetail.ToString() ?? string.Empty),
                    new InternalTableViewModel
                    {
                        IconColor = "Primary",
                        Background = "Primary",
                        Selected = true,
                        SysCode = "SO"
                    }
                ).FirstOrDefault();
            if (status is not null)
            {
                var documentType = new DocumentType
                {
                    IconColor = "Primary",
                    Background = "Primary",
                    selected = true,
                    systemCode = "APPLY"
                };
                // Transactions are fetched for the status's StartYear and EndPeriod with the APPLY
                // document type.
                var items = this.Context.GetItemTransactionWithinYearAndPeriod(status.StartYear, status.EndPeriod, documentType);
                var documents = new List<string?>();
                foreach (var item in items)
                {
                    // SR transactions add the receivable header's code, and also the cash receipt
                    // code when the header has one.
                    if (item.ItemTransactionType.SysCode == "SR")
                    {
                        foreach (var model in (item.SODetailItemTransactions ?? new()))
                        {
                            documents.Add($"{item.Year}/{item.Period}/{item.Code}/{model.ARDetail.Header.Code}");
                            documents.Add(model.ARDetail.Header.IDCashReceiptHeader is not null
                                ? $"{item.Year}/{item.Period}/{item.Code}/{this.DbContext.CashReceiptHeader.Where(s => s.IDCashReceiptHeader.Equals(model.ARDetail.Header.IDCashReceiptHeader)).Select(s => s.Code).FirstOrDefault()}"
                                : $"{item.Year}/{item.Period}/{item.Code}");
                        }
                    }
                    // The second SO entry prefers the cash receipt code. If there is none, it uses
                    // the sales order code when the header has a sales order and no salesman, then
                    // the returned-from order code, and otherwise no fourth part.
                    if (item.ItemTransactionType.SysCode == "SO")
                    {
                        foreach (var model in (item.SODetailItemTransactions ?? new()))
                        {
                            documents.Add($"{item.Year}/{item.Period}/{item.Code}/{model.ARDetail.Header.Code}");
                            documents.Add(model.ARDetail.Header.IDCashReceiptHeader is not null
                                ? $"{item.Year}/{item.Period}/{item.Code}/{this.DbContext.CashReceiptHeader.Where(s => s.IDCashReceiptHeader.Equals(model.ARDetail.Header.IDCashReceiptHeader)).Select(s => s.Code).FirstOrDefault()}"
                                : model.ARDetail.Header.IDSalesOrder is not null && model.ARDetail.Header.Salesman is null
                                ? $"{item.Year}/{item.Period}/{item.Code}/{this.DbContext.SOHeader.Where(s => s.IDSOHeader.Equals(model.ARDetail.Header.IDSalesOrder)).Select(s => s.Code).FirstOrDefault()}"
                                : model.ARDetail.Header.IDSOHeaderOfReturn is not null
                                ? $"{item.Year}/{item.Period}/{item.Code}/{this.DbContext.SOHeader.Where(s => s.IDSOHeader.Equals(model.ARDetail.Header.IDSOHeaderOfReturn)).Select(s => s.Code).FirstOrDefault()}"
                                : $"{item.Year}/{item.Period}/{item.Code}");
                        }
                    }
                }
                // Duplicates are removed before joining with ", ".
                response.Object2 = string.Join(", ", documents.Distinct());
            }
        }
        return response;
    }


    /// <summary>
    /// Uses the same on-hand signs as SaveSOReceipts, so Increase adds and Decrease subtracts; the
    /// caller picks the direction through onHandModify. It then refreshes the receipt status under
    /// "SO" and returns a short summary in Object2, with Success set to true on any response that
    /// is returned.
    /// </summary>
    public PostResponse<TKey, string, string, string, string, string>
        ReverseSOReceipts<TSOReceiptViewModel>(List<TSOReceiptViewModel> receipts, OnHandModifyType onHandModify, string moduleTransaction)
        where TSOReceiptViewModel : ISOReceiptViewModel<TKey>
    {
        TKey? ItemLocationID = default;
        // Starts from the first receipt's order and is replaced by each non-kit line's own.
        var SOHeaderID = receipts.Select(e => e.SOHeaderID).FirstOrDefault();
        foreach (var detail in receipts)
        {
            var item = this.GetItemMasterById(detail.ItemMasterID);
            if (
                item is IItemMasterConsignment<TKey> iconsigment
                && iconsigment.IsKit
                && item.IsInventory
            )
            {
                var components = this.DbContext.ItemKit
                    .Where(x => x.IDItemMaster.Equals(item.IDItemMaster))
                    .ToList();

                if (components.Any())
                {
                    decimal onHandAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity : detail.Quantity * -1;

                    foreach (var component in components)
                    {
                        this.AdjustInventory(component.IDCompItemMaster, null, component.ComponentQty * onHandAdjust, 0, 0);
                    }
                }
            }
            else
            {
                SOHeaderID = detail.SOHeaderID;
                // Same location match as SaveSOReceipts, and no match leaves a null key.
                ItemLocationID = this.DbContext.ItemLocation.Where(i =>
                    i.IDItemMaster.Equals(detail.ItemMasterID)
                    && (i.Store == detail.Store || i.Store == null && detail.Store == String.Empty)
                    && (i.Bin == detail.Bin || i.Bin == null && detail.Bin == String.Empty)
                    && (i.ItemLot == detail.ItemLot || i.ItemLot == null && detail.ItemLot == String.Empty)
                    && (i.ItemSerial == detail.ItemSerial || i.ItemSerial == null && detail.ItemSerial == String.Empty)
                ).Select(i => new { i.IDItemLocation }).FirstOrDefault()?.IDItemLocation;

                decimal onHandAdjust = onHandModify == OnHandModifyType.Increase ? detail.Quantity : detail.Quantity * -1;

                this.AdjustInventory(detail.ItemMasterID, ItemLocationID, onHandAdjust, 0, 0);
            }
        }

        this.DbContext.UpdateReceiptStatus(SOHeaderID, "SO");

        var details = this.DbContext.SOHeader.Where(p => p.IDSOHeader.Equals(SOHeaderID))
            .Select(p => new
            {
                p.IDSOHeader,
                SODetails = p.SODetails.OrderByDescending(p => p.IDSODetail),
                IDSOHeaderReturn = this.DbContext.SOHeader.Where(pp => pp.IDSOHeader.Equals(p.IDSOHeaderOfReturn)).Select(pp => pp.Code)
            })
            .FirstOrDefault();

        var response = new PostResponse<TKey, string, string, string, string, string>()
        {
            HasChanges = false,
            Success = true,
            Object1 = details?.IDSOHeader
        };
        if (details is not null)
        {
            // Called with the line keys only, and the result is used directly.
            var status = this.DbContext.GetItemTransactionListStatus(details.SODetails.Select(p => p.IDSODetail.ToString() ?? string.Empty));
            if (status is not null)
            {
                // Five status fields, including ARTotal, are joined with slashes using
                // this.Context.TGNULO as the format provider.
                var summary = string.Format(this.Context.TGNULO,
                    "{0}/{1}/{2}/{3}/{4}",
                    status.IDTaxLocation,
                    status.ARTotal,
                    status.SOHeaderID,
                    status.IDCompany,
                    status.CreatedBy
                    );

                // Object2 joins the header key, the newest line's key and the summary with single
                // spaces.
                response.Object2 = $"{details.IDSOHeader} {details.SODetails.FirstOrDefault()?.IDSODetail} {summary}";
            }
        }
        return response;
    }

    /// <summary>
    /// Looks up a non-deleted account in the current company by full number, without tracking. It
    /// returns either the account's key, counter, description, name and code, or an exception
    /// message.
    /// </summary>
    public async Task<GLAccountNumberValidResult> IsValidGLAccountNumberAsync(string accountNumber)
    {
        var result = new GLAccountNumberValidResult();

        // SingleOrDefaultAsync throws when more than one account matches, so duplicate full
        // numbers in a company end in an exception, not a result.
        var account = await this.DbContext.GLAccount.AsNoTracking()
            .Where(
                s =>
                    s.FullNumber == accountNumber &&
                    s.IsDeleted == false &&
                    s.IDCompany.Equals(this.HttpUser.CurrentCompany.IDCompany)
            )
            .Select(s => new
            {
                s.IDGLAccount,
                Counter = s.TBRGLAccount.Count(),
                s.AccountDescription,
                s.AccountName,
                Code = s.FullNumber,
                s.FullName
            })
            .SingleOrDefaultAsync();

        if (account is null)
        {
            // The message is Strings.InvalidAccountNumber with the number filled in, and the
            // result's other fields keep their defaults.
            result.Exception = string.Format(Strings.InvalidAccountNumber, accountNumber);
            return result;
        }

        result.IDGLAccount = account.IDGLAccount;

        // Counter is the number of TBRGLAccount rows related to the account.
        result.Counter = account.Counter;
        result.AccountDescription = account.AccountDescription;
        result.AccountName = account.AccountName;
        result.Code = account.Code;
        return result;
    }
}
