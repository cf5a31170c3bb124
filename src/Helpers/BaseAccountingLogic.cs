/*
 * Builds and saves double-entry general-ledger postings for receivable invoices and credit memos,
 * accepted payable invoices and payable voids, all through one injected accounting context.
 * ARHeaderGLPost reads an invoice, its lines and the first default-accounts row, builds up to six
 * debit/credit lines, and passes them to PostGL. PostGL checks the balance and each account before
 * saving one posted header with its lines. APHeaderAccept writes caller-supplied lines without
 * those checks, and APHeaderVoid reverses every line already posted for a payable record. Failures
 * come back as message strings or false rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Talrenia.Accounting.ViewModels.GLHeader;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;
using Talrenia.Accounting.Data;

namespace Talrenia.Accounting.Helpers
{
    public abstract partial class BaseAccountingLogic<TKey> where TKey : struct, System.IEquatable<TKey>
    {
        /// <summary>
        /// Every method reads and writes through this context and ends with SaveChanges on it.
        /// </summary>
        private readonly IAccountingDbContext<TKey> db;

        public BaseAccountingLogic(IAccountingDbContext<TKey> db)
        {
            this.db = db;
        }

        /// <summary>
        /// Returns "Posted" on success, otherwise a message. Void swaps the debit and credit side
        /// of every line it builds.
        /// </summary>
        public virtual string ARHeaderGLPost(TKey ARHeaderID, bool Void = false)
        {
            var result = "";
            var invoiceType = "";
            var arHeader = db.ARHeader.FirstOrDefault(a => a.IDARHeader.Equals(ARHeaderID));
            if (arHeader == null) return "Invoice was not found.";
            invoiceType = arHeader.ARHeaderTypeSys;

            var arDetail = db.ARDetail.Where(d => d.ARHeaderID.Equals(ARHeaderID)).ToList();
            if (arDetail.Count == 0) return "Invoice detail was not found.";

            var sysValues = db.ApplicationDefault.FirstOrDefault();
            if (sysValues == null) return "GL Default Accounts are not setup.";

            // This is cost, not price: UnitCost times Quantity over every line, freight lines
            // included. For example, lines of 4×10 and 2×5 give 50.
            var amount = arDetail.Sum(a => (a.UnitCost) * (a.Quantity));
            // Freight is valued at DiscountedPrice, unlike the cost figure above.
            var freightAmount = arDetail.Where(a => a.ARDetailTypeSys == "Freight").Sum(a => a.DiscountedPrice * a.Quantity);
            // Revenue is whatever the invoice total leaves after freight and tax. A total of 120
            // with freight 10 and tax 8 gives 102.
            var revenueAmount = arHeader.TotalAmount - freightAmount - arHeader.TaxTotal;

            var glDetail = new List<GLDetailViewModelWrapper<TKey>>();

            if (amount != 0)
            {
                var vm = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                vm.GLDetail.GLAccountID = sysValues.InventoryGLAccountID.GetValueOrDefault();
                // An unvoided invoice or a voided credit memo credits this account. Every other
                // combination debits it, including a type string that is neither value.
                if ((invoiceType == "Invoice" && !Void) || (invoiceType == "Credit Memo" && Void)) { vm.Credit = amount; } else { vm.Debit = amount; }
                glDetail.Add(vm);
            }

            if (revenueAmount != 0)
            {
                var vm = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                vm.GLDetail.GLAccountID = sysValues.RevenueGLAccountID.GetValueOrDefault();
                if ((invoiceType == "Invoice" && !Void) || (invoiceType == "Credit Memo" && Void)) { vm.Credit = revenueAmount; } else { vm.Debit = revenueAmount; }
                glDetail.Add(vm);
            }

            if (arHeader.TaxTotal != 0)
            {
                var vm = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                vm.GLDetail.GLAccountID = sysValues.SalesTaxPayableGLAccountID.GetValueOrDefault();
                if ((invoiceType == "Invoice" && !Void) || (invoiceType == "Credit Memo" && Void)) { vm.Credit = arHeader.TaxTotal; } else { vm.Debit = arHeader.TaxTotal; }
                glDetail.Add(vm);
            }

            if (freightAmount != 0)
            {
                var vm = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                vm.GLDetail.GLAccountID = sysValues.CustomerShippingGLAccountID.GetValueOrDefault();
                if ((invoiceType == "Invoice" && !Void) || (invoiceType == "Credit Memo" && Void)) { vm.Credit = freightAmount; } else { vm.Debit = freightAmount; }
                glDetail.Add(vm);
            }

            // Receivables sit on the side opposite revenue, tax and freight. With the example
            // figures, credits are 50+102+8+10=170 and debits are 120 (receivable) plus 50 (cost
            // of goods) = 170, which balances.
            if (arHeader.TotalAmount != 0)
            {
                var vm = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                vm.GLDetail.GLAccountID = sysValues.ARGLAccountID.GetValueOrDefault();
                if ((invoiceType == "Invoice" && !Void) || (invoiceType == "Credit Memo" && Void)) { vm.Debit = arHeader.TotalAmount; } else { vm.Credit = arHeader.TotalAmount; }
                glDetail.Add(vm);
            }

            // This mirrors the inventory line on the other side, so the two cost lines offset each
            // other in PostGL's balance check.
            if (amount != 0)
            {
                var vm = new GLDetailViewModelWrapper<TKey>(db.GLDetail.New());
                vm.GLDetail.GLAccountID = sysValues.COGSGLAccountID.GetValueOrDefault();
                if ((invoiceType == "Invoice" && !Void) || (invoiceType == "Credit Memo" && Void)) { vm.Debit = amount; } else { vm.Credit = amount; }
                glDetail.Add(vm);
            }

            // This is the fallback text for a type other than "Invoice" or "Credit Memo".
            var descr = invoiceType + " " + ARHeaderID.ToString();
            if (invoiceType == "Invoice" && !Void) { descr = "Sales Invoice # " + ARHeaderID.ToString(); }
            else if (invoiceType == "Invoice" && Void) { descr = "Voided Sales Invoice # " + ARHeaderID.ToString(); }
            else if (invoiceType == "Credit Memo" && !Void) { descr = "Credit Memo # " + ARHeaderID.ToString(); }
            else if (invoiceType == "Credit Memo" && Void) { descr = "Voided Credit Memo # " + ARHeaderID.ToString(); }

            // If the invoice has no date, the current local time is used as the post date.
            result = PostGL(arHeader.InvoiceDate ?? System.DateTime.Now, "ARHeader", ARHeaderID, descr, glDetail);

            return result;
        }

        /// <summary>
        /// The stored account number is compared as text with the input, so the match must be
        /// exact.
        /// </summary>
        public async virtual Task<GLAccountNumberValidResult> GLAccountNumberValid(string accountNumber)
        {
            var result = new GLAccountNumberValidResult();

            var glaccount = await db.GLAccount.FirstOrDefaultAsync(c => c.AccountNumber.ToString() == accountNumber);
            if (glaccount != null)
            {
                result.Error = null;
                result.IsValid = true;
            }
            else
            {
                result.Error = "Account number is invalid!";
                result.IsValid = false;
            }

            return result;
        }

        public virtual string PostGL(DateTime PostDate, string Tablename, TKey RecordID, string Description, List<GLDetailViewModelWrapper<TKey>> glDetail)
        {
            var result = "";

            var sumDebits = glDetail.Sum(d => d.Debit);
            var sumCredits = glDetail.Sum(d => d.Credit);

            // The comparison is exact equality; any difference in the sums rejects the whole
            // posting.
            if (sumDebits == sumCredits)
            {
                foreach (var detail in glDetail)
                {
                    // Each line needs a positive debit or credit. A zero or negative line rejects
                    // the posting, so a negative revenue or cost from ARHeaderGLPost ends here.
                    // Nothing has been added to the context yet.
                    if (detail.Debit > 0 || detail.Credit > 0)
                    {
                        // If both sides are positive, the debit wins and the credit is ignored.
                        if (detail.Debit > 0) { detail.GLDetail.GLDetailTypeSys = "Debit"; detail.GLDetail.Amount = detail.Debit; }
                        else { detail.GLDetail.GLDetailTypeSys = "Credit"; detail.GLDetail.Amount = detail.Credit; }

                        // Accounts are looked up one query per line. The first unknown account
                        // stops the posting before anything is saved.
                        var account = db.GLAccount.FirstOrDefault(c => c.IDGLAccount.Equals(detail.GLDetail.GLAccountID));
                        if (account != null) { detail.GLDetail.GLAccountID = account.IDGLAccount; }
                        else { result = "Failed to post because of invalid account number."; return result; }
                    }
                    else { result = "Failed to post because of invalid detail."; return result; }
                }

                // The header is created only after every line has passed the checks above.
                var glHeader = db.GLHeader.New();
                glHeader.PostDate = PostDate;
                glHeader.TableName = Tablename;
                glHeader.RecordID = RecordID;
                glHeader.Description = Description;
                glHeader.GLHeaderStatusSys = "Posted";

                db.Add(glHeader);

                foreach (var detail in glDetail)
                {
                    var newDetail = db.GLDetail.New();

                    // Lines link to the header through the navigation property, so one SaveChanges
                    // writes the header and all its lines.
                    newDetail.GLHeader = glHeader;
                    newDetail.GLDetailTypeSys = detail.GLDetail.GLDetailTypeSys;
                    newDetail.Amount = detail.GLDetail.Amount;
                    newDetail.GLAccountID = detail.GLDetail.GLAccountID;

                    db.Add(newDetail);
                }

                db.SaveChanges();
            }
            else { result = "Failed to post because credits do not equal debits."; return result; }

            // Control reaches here only when the balanced branch completed without returning
            // early.
            result = "Posted";

            return result;
        }

        /// <summary>
        /// Returns false if the payable header is missing. The grid is written as given, with no
        /// balance or account check.
        /// </summary>
        public virtual bool APHeaderAccept(TKey IDAPHeader, IList<IGLDetailViewModel<TKey>> grid)
        {
            var header = db.APHeader.FirstOrDefault(a=> a.IDAPHeader.Equals(IDAPHeader));
            if (header != null)
            {
                var glHeader = db.GLHeader.New();
                glHeader.Description = "AP Invoice " + header.IDAPHeader;
                glHeader.TableName = "APHeader";
                glHeader.PostDate = header.InvoiceDate;
                glHeader.GLHeaderStatusSys = "Posted";
                glHeader.RecordID = header.IDAPHeader;

                db.GLHeader.Add(glHeader);

                foreach (var detail in grid)
                {
                    var gldetail = db.GLDetail.New();

                    // Linked through the navigation, so the header and its lines are saved
                    // together, or none of them.
                    gldetail.GLHeader = glHeader;
                    // Any line without a positive debit is stored as a credit of its Credit value,
                    // even when that value is zero.
                    gldetail.GLDetailTypeSys = (detail.Debit > 0) ? "Debit" : "Credit";
                    gldetail.Amount = (detail.Debit > 0) ? detail.Debit : detail.Credit;
                    gldetail.GLAccountID = detail.GLAccountID;
                    // Among the postings built here, only these lines get an AddDate.
                    gldetail.AddDate = System.DateTime.Now;

                    db.GLDetail.Add(gldetail);
                }

                db.SaveChanges();
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Always returns "Posted", and it does not check that the payable record exists.
        /// </summary>
        public virtual string APHeaderVoid(TKey IDAPHeader, System.DateTime VoidDate)
        {
            var glHeader = db.GLHeader.New();
            glHeader.Description = "Voiding AP Invoice " + IDAPHeader.ToString();
            glHeader.TableName = "APHeader";
            glHeader.PostDate = VoidDate;
            glHeader.GLHeaderStatusSys = "Posted";
            glHeader.RecordID = IDAPHeader;

            db.GLHeader.Add(glHeader);
            // The header is saved before the query so its key can be set on the reversal lines.
            db.SaveChanges();
            
            // This picks up the lines of every earlier posting for this record, including any
            // earlier void. The new header has no lines yet, so it adds none.
            var details = (from d in db.GLDetail
                           join h in db.GLHeader on d.GLHeaderID equals h.IDGLHeader
                           where h.TableName == "APHeader" && h.RecordID.Equals(IDAPHeader)
                           select d).ToList();

            foreach (var detail in details)
            {
                var voidDetail = db.GLDetail.New();

                voidDetail.GLHeaderID = glHeader.IDGLHeader;
                // Each side is flipped: "Credit" becomes "Debit", and any other value becomes
                // "Credit".
                voidDetail.GLDetailTypeSys = detail.GLDetailTypeSys == "Credit"  ? "Debit" : "Credit";
                voidDetail.Amount = detail.Amount;
                voidDetail.GLAccountID = detail.GLAccountID;

                db.GLDetail.Add(voidDetail);
            }

            // The second save writes only the reversal lines, because the header was saved
            // earlier.
            db.SaveChanges();
            return "Posted";
        }
    }

}
