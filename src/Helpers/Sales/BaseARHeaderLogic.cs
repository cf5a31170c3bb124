/*
 * Manages accounts-receivable headers and their detail lines: it builds blank view models, copies
 * view models to and from entities by reflection, saves them, and renders and emails an invoice as
 * a PDF. Posting to the general ledger goes through the injected accounting logic. Accepting a
 * saved invoice and voiding one both wait for that call to return "Posted" before changing status.
 * Voiding can also reverse stock movements by writing opposite item transactions and adjusting
 * location and lot/serial quantities. Database methods work on the one injected context, so entity
 * changes are persisted only by each method's own SaveChanges calls.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrenia.Common.Models;
using Talrenia.Common.Helpers;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels.ARHeader;
using Talrenia.Company.Data;
using Talrenia.Attachments.Common.Helpers;
using System.Web;
using Telerik.Reporting;
using Talrenia.TelerikReporting;
using Talrenia.EmailNote.Helpers;

namespace Talrenia.Accounting.Helpers.Sales
{
    /// <summary>
    /// Generic over the key type; the struct and IEquatable constraints let keys be compared with
    /// Equals inside queries and be passed as nullable TKey? to VoidARHeader.
    /// </summary>
    public abstract class BaseARHeaderLogic<TKey> where TKey : struct, IEquatable<TKey>
    {

        #region Private Members  

        /// <summary>
        /// Shared context; entities loaded in a method stay tracked, so setting their properties is
        /// enough for the following SaveChanges to write them.
        /// </summary>
        private readonly IAccountingDbContext<TKey> db;

        /// <summary>
        /// Supplies general ledger posting and invoice total calculation; it is public, so callers
        /// and derived classes can reach it directly.
        /// </summary>
        public readonly BaseAccountingLogic<TKey> BaseAccountingLogic;

        /// <summary>
        /// Used by the catch block of SendSalesInvoiceEmail to record failures.
        /// </summary>
        private readonly ILogger Logger;

        public BaseARHeaderLogic(IAccountingDbContext<TKey> db, BaseAccountingLogic<TKey> baseAccountingLogic, ILogger logger)
        {
            this.db = db;
            BaseAccountingLogic = baseAccountingLogic;
            Logger = logger;
        }

        #endregion


        #region Public Methods 

        /// <summary>
        /// Returns "OK" only when the header exists and the reversing ledger post reports "Posted";
        /// otherwise it returns "ERROR" and changes nothing. Stock is reversed only when
        /// ReverseShipment is set and the header has a sales order key.
        /// </summary>
        public virtual string VoidARHeader(TKey? id, bool ReverseShipment)
        {
            string Result;

            // A null id or an unknown key leaves model null, which gives "ERROR".
            var model = db.ARHeader.Where(a => a.IDARHeader.Equals(id)).FirstOrDefault();
            if (model is not null)
            {
                // Runs before VoidDate is set below, so the post receives the header's stored void
                // date. Any result other than the literal "Posted" leaves the header untouched.
                Result = BaseAccountingLogic.ARHeaderGLPost(model.IDARHeader, model.VoidDate, true);

                if (Result == "Posted")
                {
                    model.ARHeaderStatusSys = "Void";
                    // Status and void date are set only after a successful post, so a failed post
                    // never marks the header Void.
                    model.VoidDate = DateTime.Now;

                    if (ReverseShipment && model.SOHeaderID.HasValue)
                    {
                        // Materialized with ToList before any rows are added, so the reversal rows
                        // created in the loop are not themselves visited.
                        var itemtransactions = db.ItemTransaction.Where(a => a.ARHeaderID.Equals(model.IDARHeader)).ToList();
                        foreach (var d in itemtransactions)
                        {
                            // A new entity is created for each transaction but added only for type
                            // SR or SO. Other types get no reversal row, yet still adjust the
                            // quantities further down.
                            var t = db.ItemTransaction.New();
                            // A sales return is offset by a sale row with the opposite quantity.
                            // For example, an SR quantity of -3 produces an SO row with quantity
                            // 3. The branch below does the mirror case.
                            if (d.ItemTransactionTypeSys == "SR")  //Sales Return
                            {
                                t.ItemMasterID = d.ItemMasterID;
                                t.ItemLocationID = d.ItemLocationID;
                                t.ItemTransactionTypeSys = "SO";
                                t.ARHeaderID = d.ARHeaderID;
                                t.TransactionCost = d.TransactionCost;
                                t.ItemLotSerialID = d.ItemLotSerialID;
                                t.RecordID = d.RecordID;
                                t.ParentID = d.ParentID;
                                t.TableName = d.TableName;
                                t.Quantity = d.Quantity * -1;
                                t.TransactionDate = DateTime.Now;
                                db.ItemTransaction.Add(t);
                                // Each reversal row is saved as soon as it is added, before the
                                // quantity adjustments for the same transaction.
                                db.SaveChanges();
                            }
                            else if (d.ItemTransactionTypeSys == "SO") //Sales
                            {
                                t.ItemMasterID = d.ItemMasterID;
                                t.ItemLocationID = d.ItemLocationID;
                                t.ItemTransactionTypeSys = "SR";
                                t.ARHeaderID = d.ARHeaderID;
                                t.TransactionCost = d.TransactionCost;
                                t.ItemLotSerialID = d.ItemLotSerialID;
                                t.RecordID = d.RecordID;
                                t.ParentID = d.ParentID;
                                t.TableName = d.TableName;
                                t.Quantity = d.Quantity * -1;
                                t.TransactionDate = DateTime.Now;
                                db.ItemTransaction.Add(t);
                                db.SaveChanges();
                            }

                            // Applies the negated quantity of every transaction that has a
                            // location, whatever its type. For example, a location holding 10 with
                            // a transaction quantity of -4 ends at 14.
                            if (d.ItemLocationID.HasValue)
                            {
                                var il = db.ItemLocation.Where(a => a.IDItemLocation.Equals(d.ItemLocationID)).FirstOrDefault();
                                il.Quantity = il.Quantity + (d.Quantity * -1);
                            }

                            // The same negated-quantity adjustment applied to the lot/serial
                            // record.
                            if (d.ItemLotSerialID.HasValue)
                            {
                                var ils = db.ItemLotSerial.Where(a => a.IDItemLotSerial.Equals(d.ItemLotSerialID)).FirstOrDefault();
                                ils.Quantity = ils.Quantity + (d.Quantity * -1);
                            }

                            // The originating sales order is reopened as "Partial" on each pass
                            // and saved together with that pass's quantity changes.
                            var soheader = db.SOHeader.Where(a => a.IDSOHeader.Equals(model.SOHeaderID)).FirstOrDefault();
                            soheader.SOHeaderStatusSys = "Partial";
                            db.SaveChanges();

                        }
                    }

                    // Persists the Void status and date; this is the only save when no shipment is
                    // reversed.
                    db.SaveChanges();

                    Result = "OK";
                }
                else
                {
                    Result = "ERROR";
                }
            }
            else
            {
                Result = "ERROR";
            }
            return Result;
        }

        /// <summary>
        /// Returns unsaved defaults for a blank form: a pending invoice dated today, with no time
        /// part.
        /// </summary>
        public virtual ARHeaderViewModel NewARHeader<ARHeaderViewModel>() where ARHeaderViewModel : IARHeaderViewModel<TKey>, new()
        {
            ARHeaderViewModel vm = new()
            {
                ARHeaderStatusSys = "Pending",
                ARHeaderTypeSys = "Invoice",
                InvoiceDate = DateTime.Today
            };

            return vm;
        }

        /// <summary>
        /// Creates new Sales Invoice
        /// Returns database key
        /// </summary>
        /// <param name="vm"></param>
        /// <returns></returns>
        public virtual async Task<TKey> AddSalesInvoice(IARHeaderViewModel<TKey> vm)
        {
            // New() supplies the entity, and ReflectionCopy then overwrites its properties from
            // the view model. The key is read only after SaveChangesAsync, so a value assigned on
            // insert is returned.
            var model = db.ARHeader.New();
            vm.ReflectionCopy(model);

            db.ARHeader.Add(model);

            await db.SaveChangesAsync();

            return model.IDARHeader;
        }

        /// <summary>
        /// Create a new Sales Detail
        /// Returns an empty Sales Detail ViewModel with the parent header: ArHeaderID, header.ARHeaderType and header.DueDate as initial data
        /// Intended for a blank Sales Detail form
        /// </summary>
        /// <typeparam name="ARDetailViewModel"></typeparam>
        /// <param name="IDARHeader"></param>
        /// <returns></returns>
        public virtual ARDetailViewModel NewARDetail<ARDetailViewModel>(TKey IDARHeader) where ARDetailViewModel : IARDetailViewModel<TKey>, new()
        {
            // Returns an unsaved view model whose detail type, need-by date and line number are
            // all derived from the parent header and its existing lines.
            ARDetailViewModel vm = new()
            {
                ARHeaderID = IDARHeader
            };

            // Maps the header type to a detail type: "Sales Return" gives "Return", "Credit Memo"
            // gives "Credit", and anything else, including a missing header, gives "Sale".
            var ARHeaderType = db.ARHeader.Where(a => a.IDARHeader.Equals(IDARHeader)).Select(a => a.ARHeaderTypeSys).FirstOrDefault();
            if (ARHeaderType == "Sales Return")
            {
                vm.ARDetailTypeSys = "Return";
            }
            else if (ARHeaderType == "Credit Memo")
            {
                vm.ARDetailTypeSys = "Credit";
            }
            else
            {
                vm.ARDetailTypeSys = "Sale";
            }

            // A null due date or a missing header falls back to the current date and time.
            vm.NeedBy = db.ARHeader.Where(a => a.IDARHeader.Equals(IDARHeader)).Select(a => a.DueDate).FirstOrDefault() ?? DateTime.Now;

            var detail = db.ARDetail.Where(a => a.ARHeaderID.Equals(IDARHeader)).OrderByDescending(a => a.LineNumber).FirstOrDefault();
            if (detail is not null)
            {
                vm.LineNumber = detail.LineNumber + 1;
            }
            else
            {
                vm.LineNumber = 1;
            }

            return vm;
        }

        /// <summary>
        /// Get an existing Sales Order Detail
        /// Returns Sales Order Detail ViewModel
        /// Intended for editing an existing Sales Order Detail
        /// </summary>
        /// <param name="IDARDetail">The Sales Order Detail ID</param>
        /// <returns>Sales Order Detail ViewModel</returns>
        public virtual async Task<ARDetailViewModel> GetARDetail<ARDetailViewModel>(TKey IDARDetail) where ARDetailViewModel : class, IARDetailViewModel<TKey>, new()
        {
            // Returns null when the detail key is not found; the instance created here is then
            // discarded.
            ARDetailViewModel vm = new();

            var model = await db.ARDetail.Where(a => a.IDARDetail.Equals(IDARDetail)).FirstOrDefaultAsync();
            if (model is not null)
            {
                model.ReflectionCopy(vm);
                // The item number is looked up separately by ItemMasterID, since only the key is
                // copied from the entity.
                vm.Item = db.ItemMaster.Where(a => a.IDItemMaster.Equals(vm.ItemMasterID)).Select(a => a.ItemNumber).FirstOrDefault();
                var ARHeaderStatusSys = db.ARHeader.Where(a => a.IDARHeader.Equals(vm.ARHeaderID)).Select(a => a.ARHeaderStatusSys).FirstOrDefault();
                // Only a detail under a "Pending" header can be edited; Accepted, Void or a
                // missing header make it read-only.
                vm.CanEdit = ARHeaderStatusSys == "Pending";

                return vm;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Saves a Sales Invoice
        /// Returns the posting result when accepted, otherwise "Saved"
        /// </summary>
        /// <param name="vm"></param>
        /// <returns></returns>
        public virtual async Task<string> SaveSalesInvoice(IARHeaderViewModel<TKey> vm, string StatusChange = "")
        {
            string Result = "";
            // An unknown header key returns an empty string and nothing is saved.
            var model = await db.ARHeader.Where(a => a.IDARHeader.Equals(vm.IDARHeader)).FirstOrDefaultAsync();
            if (model is not null)
            {
                vm.ReflectionCopy(model);
                // Totals are calculated after the view model values are copied onto the tracked
                // entity, using the model's tax rate.
                BaseAccountingLogic.CalculateSalesInvoiceTotals(model.IDARHeader, model.TaxRate);
                if (StatusChange == "Accepted")
                {
                    // On acceptance the type follows the sign of the total. A Credit Memo
                    // totalling 120 becomes an Invoice, an Invoice totalling -50 becomes a Credit
                    // Memo, and a zero total keeps its type.
                    if (model.ARHeaderTypeSys == "Credit Memo" && model.TotalAmount > 0)
                    {
                        model.ARHeaderTypeSys = "Invoice";
                    }
                    if (model.ARHeaderTypeSys == "Invoice" && model.TotalAmount < 0)
                    {
                        model.ARHeaderTypeSys = "Credit Memo";
                    }

                    // If posting returns anything other than "Posted", that text goes back to the
                    // caller and the status stays unchanged. The copied values and any type change
                    // are still saved below.
                    Result = BaseAccountingLogic.ARHeaderGLPost(model.IDARHeader, null, false);
                    if (Result == "Posted")
                    {
                        model.ARHeaderStatusSys = "Accepted";
                        model.AcceptedDate = DateTime.Today;
                    }
                }
                else
                {
                    Result = "Saved";
                }

                await db.SaveChangesAsync();
            }
            return Result;
        }

        /// <summary>
        /// Saves Sales Order Detail
        /// Creates a new Sales Order Detail is SalesDetailID is undefined  
        /// Returns the key of the Sales Order Detail
        /// </summary>
        /// <param name="vm"></param>
        /// <returns></returns>
        public virtual async Task<TKey> SaveSalesInvoiceDetail(IARDetailViewModel<TKey> vm)
        {
            // Works as an upsert: when no detail matches the view model's key, a new tracked
            // entity is added first and then filled by ReflectionCopy.
            var model = await db.ARDetail.Where(a => a.IDARDetail.Equals(vm.IDARDetail)).FirstOrDefaultAsync();
            if (model is null)
            {
                model = db.ARDetail.New();
                db.ARDetail.Add(model);
            }

            vm.ReflectionCopy(model);

            // The key is read after saving, so a newly inserted row returns the key it was given.
            db.SaveChanges();

            return model.IDARDetail;
        }

        public virtual async Task<byte[]> PrintSalesInvoice(TKey IDARHeader, ITelerikHelper telerikHelper)
        {
            // The report template takes the header key through a parameter named ARHeaderID and is
            // rendered to PDF bytes.
            ParameterCollection parameters = new()
            {
                { "ARHeaderID", IDARHeader }
            };

            return await telerikHelper.RenderReport("Sales Invoice Report.trdp", parameters, "PDF");
        }

        /// <summary>
        /// Returns true if the email is sent or else false.
        /// In case of exception while building or sending the email it logs the error and returns false.
        /// </summary>
        /// <typeparam name="ARHeaderEmailViewModel">Must be an instance of IARHeaderEmailViewModel<TKey></typeparam>
        /// <param name="vm">An instance of IARHeaderViewModel<TKey> which is used for binding, and emailing.</param>
        /// <param name="logger">ILogger instance</param>
        /// <returns></returns>
        public virtual async Task<bool> SendSalesInvoiceEmail<ARHeaderEmailViewModel>(IARHeaderViewModel<TKey> vm, string reportsPath, IAttachments<TKey> attachments,
            IEmailClient<TKey> EmailClient, ITelerikHelper telerikHelper, ILogger logger) where ARHeaderEmailViewModel : class, IARHeaderEmailViewModel<TKey>, new()
        {
            // Both lookups run before the try block, so exceptions from them reach the caller
            // instead of producing a false return.
            var model = await db.ARHeader.FindAsync(vm.IDARHeader);

            // The first contact with the same email address supplies the recipient's display name.
            var contact = db.Contact.Where(e => e.EmailAddress == vm.EmailAddress).FirstOrDefault();

            try
            {
                var bytes = await PrintSalesInvoice(model.IDARHeader, telerikHelper);

                IConfigurationSettings<TKey> configurationSettings = await EmailClient.GetConfigurationSettings(null);

                string? emailAddress = vm.EmailAddress;

                var emailViewModel = new ARHeaderEmailViewModel();
                vm.ReflectionCopy(emailViewModel);

                // Uses "FirstName LastName" when a contact matched; otherwise the raw email
                // address is shown as the recipient.
                emailViewModel.Recipient = contact is not null ? contact.FirstName + " " + contact.LastName : vm.EmailAddress;

                EmailAttachment attachment = new()
                {
                    FileName = $"Sales Invoice {model.IDARHeader}.pdf",
                    Data = bytes
                };

                Dictionary<string, object> ViewBag = new();
                // Flattens the email view model's properties into a dictionary that the Razor
                // template reads as its ViewBag.
                emailViewModel.ReflectionCopyToDictionary(ViewBag);

                List<EmailAttachment>? emailAttachments = new();
                emailAttachments.Add(attachment);

                // Sends the "Sales Invoice Email" template to the view model's address, with the
                // PDF attached. The table link ties the sent email to this ARHeader record.
                TemplatedEmailRazorOptions<TKey> templatedEmailRazorOptions = new(configurationSettings, "Sales Invoice Email");
                templatedEmailRazorOptions.ViewBag = ViewBag;
                templatedEmailRazorOptions.EmailAddress.Add(emailViewModel.EmailAddress);
                templatedEmailRazorOptions.Attachments = emailAttachments;
                templatedEmailRazorOptions.TableLinks.Add(new TableLink<TKey>("ARHeader", emailViewModel.IDARHeader));

                await EmailClient.TemplatedEmailRazor(templatedEmailRazorOptions);

                return true;
            }
            catch (Exception exception)
            {
                Logger.LogError(exception);
                return false;
            }
        }

        public virtual async Task<T?> GetARHeader<T>(TKey IDARHeader) where T : class, IARHeaderViewModel<TKey>, new()
        {
            T vm = new();

            // Returns null when the header is not found.
            var model = await db.ARHeader.Where(a => a.IDARHeader.Equals(IDARHeader)).FirstOrDefaultAsync();
            if (model is not null)
            {
                model.ReflectionCopy(vm);

                // Subtotal is derived from the stored totals. For example, a total of 118 with tax
                // 8 and freight 10 gives a subtotal of 100.
                vm.SubtotalAmount = vm.TotalAmount - vm.TaxTotal - vm.FreightTotal;

                // Display descriptions for the type and status codes come from lookup tables; a
                // code with no matching row yields null.
                vm.ARHeaderType = db.SysARHeaderType.Where(a => a.SysValue == vm.ARHeaderTypeSys).Select(a => a.Description).FirstOrDefault();
                vm.ARHeaderStatus = db.SysARHeaderStatus.Where(a => a.SysValue == vm.ARHeaderStatusSys).Select(a => a.Description).FirstOrDefault();
                // Bill-to and ship-to company numbers and names are each fetched with a separate
                // query; a missing company leaves the field null.
                vm.BillTo = db.Company.Where(a => a.IDCompany.Equals(vm.BillToCompanyID)).Select(a => a.CompanyNumber).FirstOrDefault();
                vm.BillToName = db.Company.Where(a => a.IDCompany.Equals(vm.BillToCompanyID)).Select(a => a.CompanyName).FirstOrDefault();
                vm.ShipTo = db.Company.Where(a => a.IDCompany.Equals(vm.ShipToCompanyID)).Select(a => a.CompanyNumber).FirstOrDefault();
                vm.ShipToName = db.Company.Where(a => a.IDCompany.Equals(vm.ShipToCompanyID)).Select(a => a.CompanyName).FirstOrDefault();

                return vm;
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
