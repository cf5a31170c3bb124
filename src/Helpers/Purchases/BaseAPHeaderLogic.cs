using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels.APHeader;
using Talrenia.Accounting.ViewModels.GLHeader;
using Talrenia.Common.Helpers;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;


namespace Talrenia.Accounting.Helpers.Purchases
{
    /// <summary>
    /// Clase lógica base para la entidad <see cref="IAPHeader">Factura de Proveedor</see>, para ser utilizada como base para
    /// una determinada implementación concreta.
    /// </summary>
    /// <typeparam name="TKey">El tipo de la llave primaria de la entidad <see cref="IAPHeader">Factura de Proveedor</see>.</typeparam>
    public abstract class BaseAPHeaderLogic<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// El contexto de datos para los módulos  <see cref="AccountingDbContext{TKey}">Contabilidad</see>.
        /// </summary>
        private readonly IAccountingDbContext<TKey> db;
        
        /// <summary>
        /// Instancia del helper <see cref="BaseAccountingLogic{TKey}"/> compartida con las clases derivadas.
        /// </summary>
        public readonly BaseAccountingLogic<TKey> BaseAccountingLogic;

        /// <summary>
        /// Inicializa una instancia de la clase <see cref="BaseAPHeaderLogic{TKey}">BaseAPHeaderLogic</see>.
        /// </summary>
        /// <param name="db">El contexto de datos para acceder las entidades del módulo <see cref="AccountingDbContext{TKey}">Contabilidad</see>.</param>
        /// <param name="baseAccountingLogic">El helper general del módulo de contabilidad</param>
        public BaseAPHeaderLogic(IAccountingDbContext<TKey> db, BaseAccountingLogic<TKey> baseAccountingLogic)
        {
            this.db = db;
            this.BaseAccountingLogic = baseAccountingLogic;
        }

        /// <summary>
        /// Crea una nueva instancia de la clase <see cref="APHeaderViewModel"/>.
        /// </summary>
        /// <param name="isQuote">No se utiliza.</param>
        /// <returns></returns>
        public virtual APHeaderViewModel NewAPHeader<APHeaderViewModel>(bool isQuote = false) where APHeaderViewModel : class, IAPHeaderViewModel<TKey>, new()
        {
            // New invoices start as Payable and Pending, dated now. Pending is the only status
            // that allows deletion.
            APHeaderViewModel vm = new APHeaderViewModel();

            vm.InvoiceDate = System.DateTime.Now;
            vm.APHeaderTypeSys = "Payable";
            vm.APHeaderStatusSys = "Pending";

            return vm;
        }

        /// <summary>
        /// Agrega un nuevo <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.
        /// </summary>
        /// <param name="APHeaderVM">El <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.</param>
        /// <returns>El <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.</returns>
        public virtual async Task<IAPHeader<TKey>> AddAPHeader<APHeaderViewModel>(APHeaderViewModel APHeaderVM) where APHeaderViewModel : class, IAPHeaderViewModel<TKey>, new()
        {

            // The discount is computed before the copy, so the new row is stored with its discount
            // date and amount.
            var discountFields
            = BaseAccountingLogic.GetPurchaseDiscount(APHeaderVM.PaymentTermID, APHeaderVM.InvoiceDate, APHeaderVM.DiscountableAmount);

            APHeaderVM.DiscountDate = discountFields.DiscountDate;
            APHeaderVM.DiscountAmount = discountFields.DiscountAmount;

            var APHeader = db.APHeader.New();


            Reflection.ReflectionCopy(APHeaderVM, APHeader);

            db.APHeader.Add(APHeader);
            await db.SaveChangesAsync();

            return APHeader;
        }

        /// <summary>
        /// Obtiene un <see cref="IAPHeader{TKey}">Documento de Proveedor</see> existente.
        /// </summary>
        /// <param name="id">El Id del <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.</param>
        /// <returns>The <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.</returns>
        public virtual async Task<APHeaderViewModel> GetAPHeader<APHeaderViewModel>(TKey id) where APHeaderViewModel : class, IAPHeaderViewModel<TKey>, new()
        {

            // A missing invoice returns null rather than an empty view model.
            var APHeader = await (db.APHeader.FindAsync(id));

            if (APHeader == null)
            {
                return default;
            }

            var APHeaderVM = new APHeaderViewModel();



            Reflection.ReflectionCopy(APHeader, APHeaderVM);

            // SubtotalAmount is the amount still open. For example, an invoice of 1000 with 250
            // applied gives 750.
            APHeaderVM.SubtotalAmount = APHeader.InvoiceAmount - APHeader.AppliedAmount;

            // If no company matches, the payee fields keep the values copied from the invoice.
            var payToCompany = db.Company.Find(APHeaderVM.PayToCompanyID);

                if (payToCompany != null)
                {
                    APHeaderVM.PayToCompanyNumber = payToCompany.CompanyNumber;
                    APHeaderVM.PayToCompanyName = payToCompany.CompanyName;

                    // The payee name and address always come from the company record, replacing
                    // any values copied from the invoice.
                    APHeaderVM.PayToName = payToCompany.CompanyName;
                    APHeaderVM.PayToAddress1 = payToCompany.Address1;
                    APHeaderVM.PayToAddress2 = payToCompany.Address2;
                    APHeaderVM.PayToCity = payToCompany.City;
                    APHeaderVM.PayToState = payToCompany.State;
                    APHeaderVM.PayToZipCode = payToCompany.ZipCode;
                    APHeaderVM.PayToCountry = payToCompany.Country;

                }


            return APHeaderVM;
        }

        /// <summary>
        /// Modifica un <see cref="IAPHeader{TKey}">Documento de Proveedor</see> existente.
        /// </summary>
        /// <param name="APHeaderVM">El <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.</param>
        /// <returns>El <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.</returns>
        public virtual async Task<IAPHeader<TKey>> SaveAPHeader<APHeaderViewModel>(APHeaderViewModel APHeaderVM) where APHeaderViewModel : class, IAPHeaderViewModel<TKey>, new()
        {
            // The early-payment discount is recomputed only while the invoice is Pending or
            // Accepted and nothing has been applied against it. Once any amount is applied, the
            // stored discount date and amount are kept as they are.
            if (APHeaderVM.APHeaderStatusSys == "Pending" || APHeaderVM.APHeaderStatusSys == "Accepted")
            {
                if (APHeaderVM.AppliedAmount == 0)
                {
                    var discountFields
                    = BaseAccountingLogic.GetPurchaseDiscount(APHeaderVM.PaymentTermID, APHeaderVM.InvoiceDate, APHeaderVM.DiscountableAmount);

                    APHeaderVM.DiscountDate = discountFields.DiscountDate;
                    APHeaderVM.DiscountAmount = discountFields.DiscountAmount;
                }
            }

            // The stored invoice is loaded by the view model's key, and all copied fields replace
            // its values. A key that matches no invoice gives null.
            var APHeader = await (db.APHeader.FindAsync(APHeaderVM.IDAPHeader));
            if (APHeader is null) return null;

            Reflection.ReflectionCopy(APHeaderVM, APHeader);


            await db.SaveChangesAsync();

            return APHeader;

        }

        /// <summary>
        /// Elimina un <see cref="IAPHeader{TKey}">Documento de Proveedor</see> existente.
        /// </summary>
        /// <param name="id">El id del <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.</param>
        /// <returns>El <see cref="StatusResult"/> con el trabajo de eliminación del <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.</returns>
        public virtual async Task<StatusResult> DeleteAPHeader(TKey id)
        {

            var APHeader = await db.APHeader.FindAsync(id);

            if (APHeader is null)
            {
                // The status strings NotFound, NotPending and OK are what callers receive.
                return new StatusResult() { status = "NotFound" };
            }

            // Only Pending invoices can be deleted. Any other status returns NotPending and
            // changes nothing.
            if (APHeader.APHeaderStatusSys != "Pending")
            {
                return new StatusResult() { status = "NotPending" };
            }

            // The order links are removed in the same save as the invoice, so both are deleted
            // together or neither is.
            db.APPOLink.RemoveRange(db.APPOLink.Where(a => a.APHeaderID.Equals(id)));

            db.APHeader.Remove(APHeader);

            await db.SaveChangesAsync();

            return new StatusResult() { status = "OK" };

        }

        /// <summary>
        /// Acepta un <see cref="IAPHeader{TKey}">Documento de Proveedor</see> existente.
        /// </summary>
        /// <param name="APHeaderVM">El <see cref="APHeaderViewModel">Documento de Proveedor</see>.</param>
        /// <returns>El <see cref="StatusResult"/> con el trabajo de aceptación del <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.</returns>
        public virtual StatusResult AcceptAPHeader<APHeaderViewModel>(APHeaderViewModel APHeaderVM, IList<IGLDetailViewModel<TKey>> glPost) where APHeaderViewModel : class, IAPHeaderViewModel<TKey>, new()
        {

            // The invoice is looked up synchronously, unlike the other methods. A missing invoice
            // returns ERROR before anything is changed.
            var APHeader = db.APHeader.Find(APHeaderVM.IDAPHeader);

            if (APHeader is null)
            {
                return new StatusResult() { status = "ERROR" };
            }

            // Caller values overwrite the entity first. The Accepted status is then forced on top
            // of them, whatever status the caller sent.
            var storedStatus = APHeader.APHeaderStatusSys;
            Reflection.ReflectionCopy(APHeaderVM, APHeader);

            APHeader.APHeaderStatusSys = "Accepted";

            // The Accepted status is stored before posting to the ledger. A false result from the
            // posting puts the stored status back and returns ERROR.
            db.SaveChanges();

            if (this.BaseAccountingLogic.APHeaderAccept(APHeader.IDAPHeader, glPost))
            {
                return new StatusResult() { status = "OK" };
            }
            else
            {
                APHeader.APHeaderStatusSys = storedStatus;
                db.SaveChanges();
                return new StatusResult() { status = "ERROR" };
            }
        }

        /// <summary>
        /// Anula un <see cref="IAPHeader{TKey}">Documento de Proveedor</see> existente.
        /// </summary>
        /// <param name="APHeaderVM">El <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.</param>
        /// <returns>El <see cref="StatusResult"/> con el trabajo de anulación del <see cref="IAPHeader{TKey}">Documento de Proveedor</see>.</returns>
        public virtual async Task<StatusResult> VoidAPHeader<APHeaderViewModel>(APHeaderViewModel APHeaderVM) where APHeaderViewModel : class, IAPHeaderViewModel<TKey>, new()
        {

            var APHeader = await (db.APHeader.FindAsync(APHeaderVM.IDAPHeader));

            if (APHeader == null)
            {
                return new StatusResult() { status = "Failed" };
            }

            // Only Accepted or Hold invoices can be voided, by their stored status. Any other
            // status returns Failed.
            if (APHeader.APHeaderStatusSys == "Accepted" || APHeader.APHeaderStatusSys == "Hold")
            {
                // The view model is copied onto the entity only once the void goes ahead.
                Reflection.ReflectionCopy(APHeaderVM, APHeader);

                APHeader.APHeaderStatusSys = "Void";
                // The Void status is saved before balances are updated, so the balance update sees
                // the invoice as void. VoidDate must have a value here, or the call throws.
                await db.SaveChangesAsync();

                // Update balances
                this.BaseAccountingLogic.APHeaderVoid(APHeader.IDAPHeader, APHeaderVM.VoidDate.Value);

                return new StatusResult() { status = "OK" };
            }
            else
            {

                // Nothing is copied or saved in this branch.
                return new StatusResult() { status = "Failed" };
            }
        }
    }
}
