/*
 * Shape of an item master record. It holds number, description, UPC, group, type and unit codes,
 * and cost, price and weight figures. It also holds reorder and safety stock levels and flags for
 * purchasable, sellable, stocking, taxable and freight items.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface IItemMaster<TKey> where TKey : struct, IEquatable<TKey>
{
    DateTime? AddDate { get; set; }
    string AddUser { get; set; }
    /// <summary>
    /// AverageCost, LastCost and StandardCost are three stored values, and this type keeps no rule
    /// linking them.
    /// </summary>
    decimal AverageCost { get; set; }
    DateTime? ChangeDate { get; set; }
    string ChangeUser { get; set; }
    /// <summary>
    /// DefaultSupplierCompanyID is nullable, so an item may have no default supplier.
    /// </summary>
    TKey? DefaultSupplierCompanyID { get; set; }
    bool FreightItem { get; set; }
    TKey IDItemMaster { get; set; }
    string ItemDescription { get; set; }
    string ItemGroupCode { get; set; }
    string ItemNumber { get; set; }
    string ItemTypeCode { get; set; }
    decimal LastCost { get; set; }
    /// <summary>
    /// LotSerialTypeSys is a plain string, so it matches entries of the SysLotSerialType set by
    /// value only.
    /// </summary>
    string LotSerialTypeSys { get; set; }
    bool Purchasable { get; set; }
    decimal ReorderQuantity { get; set; }
    decimal SafetyStock { get; set; }
    bool Sellable { get; set; }
    decimal StandardCost { get; set; }
    decimal StandardPrice { get; set; }
    bool Stocking { get; set; }
    bool Taxable { get; set; }
    string UnitOfMeasureCode { get; set; }
    string UPC { get; set; }
    decimal Weight { get; set; }
}
