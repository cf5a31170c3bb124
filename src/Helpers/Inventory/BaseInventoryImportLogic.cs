/*
 * Imports inventory items from the first worksheet of an .xlsx upload into the item master table,
 * and returns a dictionary of per-row errors plus a summary. Run checks the header row, parses
 * each data row into an ItemRow, and keeps the rows that have both an item number and a
 * description. It then adds any item group, item type and unit-of-measure values that those rows
 * name but the code tables lack, and saves them in one step. Next it inserts each new item with
 * its own SaveChanges, so a failed row does not undo rows already saved. The single context field
 * is used by every step, and its UserName is set to a timestamped import label before the first
 * save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using NPOI.XSSF.UserModel;
using Talrenia.Accounting.Data;
using Talrenia.Common.Excel;
using Talrenia.Common.Models;

#nullable disable
namespace Talrenia.Accounting.Helpers.Inventory
{
    /// <summary>
    /// Generic over the context's struct key type, which also types the supplier ID parsed from
    /// each row.
    /// </summary>
    public abstract class BaseInventoryImportLogic<TKey> 
        : ImportBase 
        where TKey : struct, System.IEquatable<TKey>
    {
        /// <summary>
        /// Every read and write in Run goes through this context, and Run leaves its UserName set
        /// to the import label after it returns.
        /// </summary>
        private IAccountingDbContext<TKey> db;

        /// <summary>
        /// Gives the base class a sample row; its properties, in declaration order, line up with
        /// the sheet columns 0 through 19 that Run reads.
        /// </summary>
        public BaseInventoryImportLogic(IAccountingDbContext<TKey> db) : base(new InventoryColumnFormat()
            {
                ItemNumber = "EXAMPLE",
                ItemDescription = "EXAMPLE DESCRIPTION",
                StandardCost = 9.99M,
                AverageCost = 9.99M,
                LastCost = 9.99M,
                StandardPrice = 9.99M,
                ItemGroupCode = "ITEM GROUP",
                Stocking = true,
                Taxable = true,
                FreightItem = false,
                Purchasable = false,
                Sellable = true,
                ItemTypeCode = "ITEM TYPE",
                UnitOfMeasureCode = "UNIT OF MEASURE",
                UPC = "UPC",
                Weight = 9.999M,
                DefaultSupplierCompanyID = 0,
                SafetyStock = 9.99M,
                ReorderQuantity = 9.99M,
                LotSerialTypeSys = "None"
        })
        {
            this.db = db;
        }

        public override Dictionary<string, string> Run(Stream file)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                // Only the reader's BaseStream is used, but disposing the reader at the end of the
                // block also disposes the uploaded stream.
                using (StreamReader sr = new StreamReader(file))
                {
                    XSSFWorkbook wb = new XSSFWorkbook(sr.BaseStream, false);
                    var sheet = wb.GetSheetAt(0);
                    // LastRowNum is the zero-based index of the last row, so a header plus 10 data
                    // rows gives 10; that value is both the loop's inclusive bound and the
                    // "Records Attempted" figure.
                    var rowCount = sheet.LastRowNum;
                    int i = 1; //we skip the header row(0)
                    int successCount = 0;
                    int failCount = 0;

                    //Check Format
                    var header = sheet.GetRow(0);

                    // A failed header check returns before any database change, with only the
                    // Format entry in the result.
                    if (!CheckFormat(header))
                    {
                        result.Add("Format", "The uploaded file does not match the required format, download the example format above");
                        return result;
                    }

                    string versionNote = "InventoryImport[" + DateTime.Now.ToString("yyyyMMdd_HH:mm:ss") + "]";

                    // Set before the first SaveChanges, so every code-table and item save in this
                    // run happens under the same label.
                    db.UserName = versionNote;
                    List<ItemRow> validEntries = new List<ItemRow>();

                    // A blank row comes back null from GetRow and is skipped without adding to
                    // failCount, but it is still included in rowCount.
                    while (i <= rowCount)
                    {
                        try
                        {
                            var row = sheet.GetRow(i);
                            if (row != null)
                            {
                                var item = new ItemRow();

                                item.ItemNumber = ParseString(row, 0);
                                item.ItemDescription = ParseString(row, 1);
                                // A null from ParseDecimal becomes 0, so a missing numeric cell
                                // does not reject the row.
                                item.StandardCost = ParseDecimal(row, 2) ?? 0;
                                item.AverageCost = ParseDecimal(row, 3) ?? 0;
                                item.LastCost = ParseDecimal(row, 4) ?? 0;
                                item.StandardPrice = ParseDecimal(row, 5) ?? 0;
                                item.ItemGroupCode = ParseString(row, 6);
                                item.Stocking = ParseBool(row, 7);
                                item.Taxable = ParseBool(row, 8);
                                item.FreightItem = ParseBool(row, 9);
                                item.Purchasable = ParseBool(row, 10);
                                item.Sellable = ParseBool(row, 11);
                                item.ItemTypeCode = ParseString(row, 12);
                                item.UnitOfMeasureCode = ParseString(row, 13);
                                item.UPC = ParseString(row, 14);
                                item.Weight = ParseDecimal(row, 15) ?? 0;
                                item.DefaultSupplierCompanyID = ParseKey<TKey>(row, 16);
                                item.SafetyStock = ParseDecimal(row, 17) ?? 0;
                                item.ReorderQuantity = ParseDecimal(row, 18) ?? 0;
                                item.LotSerialTypeSys = ParseString(row, 19);
                                item.RowNumber = i;

                                // Only item number and description are required here; the code,
                                // UPC and supplier columns may be blank.
                                if (!string.IsNullOrWhiteSpace(item.ItemNumber) && !string.IsNullOrWhiteSpace(item.ItemDescription))
                                {
                                    validEntries.Add(item);
                                }
                                else
                                {
                                    var messageStr = "";
                                    if (string.IsNullOrWhiteSpace(item.ItemNumber)) messageStr += "Item Number is Required. ";
                                    if (string.IsNullOrWhiteSpace(item.ItemDescription)) messageStr += "Item Description is Required. ";
                                    // Keys use the spreadsheet's one-based row number, so index 3
                                    // is reported as Error-Line4. Each row index adds at most one
                                    // key in this loop, so Add never meets a duplicate.
                                    result.Add("Error-Line" + (i + 1).ToString(), messageStr);
                                    failCount++;
                                }
                            }
                            i++;
                        }
                        catch (Exception ex)
                        {
                            // The pre-increment both advances the loop, because the i++ in the try
                            // is skipped after a throw, and yields the one-based label. For
                            // example, a parse error at index 4 sets i to 5 and reports
                            // Error-Line5. failCount is not raised here.
                            result.Add("Error-Line" + (++i).ToString(), ex.Message);
                        }
                        
                    }
                    // Code tables are read or changed only when at least one row is valid.
                    if (validEntries.Count > 0)
                    {

                        //Build Code Tables
                        var itemGroups = db.CodeItemGroup.ToList();
                        var itemTypes = db.CodeItemType.ToList();
                        var unitsOfMeasure = db.CodeUnitOfMeasure.ToList();

                        List<string> distinctCategories = validEntries.Where(a => !string.IsNullOrWhiteSpace(a.ItemGroupCode)).Select(a => a.ItemGroupCode).Distinct().ToList();
                        List<string> distinctItemtypes = validEntries.Where(a => !string.IsNullOrWhiteSpace(a.ItemTypeCode)).Select(a => a.ItemTypeCode).Distinct().ToList();
                        List<string> distinctUnits = validEntries.Where(a => !string.IsNullOrWhiteSpace(a.UnitOfMeasureCode)).Select(a => a.UnitOfMeasureCode).Distinct().ToList();

                        // A sheet value counts as known if it equals any existing code or
                        // description under the default ordinal string comparison, so "EA" and
                        // "ea" are treated as different values.
                        var newCategories = distinctCategories.Except(itemGroups.Select(a => a.Code).Union(itemGroups.Select(a => a.Description)));
                        var newItemtypes = distinctItemtypes.Except(itemTypes.Select(a => a.Code).Union(itemTypes.Select(a => a.Description)));
                        var newUnits = distinctUnits.Except(unitsOfMeasure.Select(a => a.Code).Union(unitsOfMeasure.Select(a => a.Description)));

                        // New codes are numbered after the current highest Sequence: with a
                        // maximum of 7 and two new groups, they get 8 and 9, and an empty table
                        // starts at 1.
                        int catOrder = itemGroups.Count > 0 ? itemGroups.Max(a => a.Sequence) : 0;

                        foreach (var cName in newCategories)
                        {
                            // Each new code uses the sheet text as both its Code and its
                            // Description.
                            var itemGroup = db.CodeItemGroup.New();
                            itemGroup.Code = cName;
                            itemGroup.Description = cName;
                            itemGroup.Active = true;
                            itemGroup.Sequence = ++catOrder;
                            db.CodeItemGroup.Add(itemGroup);
                        }
                        int typOrder = itemTypes.Count > 0 ? itemTypes.Max(a => a.Sequence) : 0;
                        foreach (var iName in newItemtypes)
                        {
                            var itemType = db.CodeItemType.New();
                            itemType.Code = iName;
                            itemType.Description = iName;
                            itemType.Active = true;
                            itemType.Sequence = ++typOrder;
                            db.CodeItemType.Add(itemType);
                        }
                        int uomOrder = unitsOfMeasure.Count > 0 ? unitsOfMeasure.Max(a => a.Sequence) : 0;
                        foreach (var iName in newUnits)
                        {
                            var unitOfMeasure = db.CodeUnitOfMeasure.New();
                            unitOfMeasure.Code = iName;
                            unitOfMeasure.Description = iName;
                            unitOfMeasure.Active = true;
                            unitOfMeasure.Sequence = ++uomOrder;
                            db.CodeUnitOfMeasure.Add(unitOfMeasure);
                        }

                        // All new codes are saved in one call, so the per-item lookups below can
                        // resolve them from the database.
                        db.SaveChanges();
                    }


                    // Loaded once per import. Each successful insert is appended, so a later row
                    // in the same file with that item number is rejected as already existing.
                    List<string> existingItemNumbers = db.ItemMaster.Select(i => i.ItemNumber).ToList();
                    // Lot/serial values that are allowed; a sheet value not in this list is stored
                    // as null rather than failing the row.
                    List<string> existingLotSerialTypeSys = db.SysLotSerialType.Select(i => i.SysValue).ToList();
                    foreach (var entry in validEntries)
                    {
                        IItemMaster<TKey> newItem = null;

                        try
                        {
                            if (!existingItemNumbers.Contains(entry.ItemNumber))
                            {
                                newItem = db.ItemMaster.New();
                                newItem.ItemNumber = entry.ItemNumber;
                                newItem.ItemDescription = entry.ItemDescription;
                                newItem.StandardCost = entry.StandardCost;
                                newItem.AverageCost = entry.AverageCost;
                                newItem.LastCost = entry.LastCost;
                                newItem.StandardPrice = entry.StandardPrice;
                                // Queries the database for each item, matching the sheet text
                                // against either Code or Description and storing the match's Code,
                                // so a description in the sheet is saved as its code.
                                newItem.ItemGroupCode = !string.IsNullOrWhiteSpace(entry.ItemGroupCode) ? db.CodeItemGroup.Where(a => a.Code == entry.ItemGroupCode || a.Description == entry.ItemGroupCode).FirstOrDefault().Code : null;
                                newItem.Stocking = entry.Stocking;
                                newItem.Taxable = entry.Taxable;
                                newItem.FreightItem = entry.FreightItem;
                                newItem.Purchasable = entry.Purchasable;
                                newItem.Sellable = entry.Sellable;
                                newItem.ItemTypeCode = !string.IsNullOrWhiteSpace(entry.ItemTypeCode) ? db.CodeItemType.Where(a => a.Code == entry.ItemTypeCode || a.Description == entry.ItemTypeCode).FirstOrDefault().Code : null;
                                newItem.UnitOfMeasureCode = !string.IsNullOrWhiteSpace(entry.UnitOfMeasureCode) ? db.CodeUnitOfMeasure.Where(a => a.Code == entry.UnitOfMeasureCode || a.Description == entry.UnitOfMeasureCode).FirstOrDefault().Code : null;
                                newItem.UPC = entry.UPC;
                                newItem.Weight = entry.Weight;
                                newItem.DefaultSupplierCompanyID = entry.DefaultSupplierCompanyID;
                                newItem.SafetyStock = entry.SafetyStock;
                                newItem.ReorderQuantity = entry.ReorderQuantity;
                                newItem.LotSerialTypeSys = !string.IsNullOrWhiteSpace(entry.LotSerialTypeSys) && existingLotSerialTypeSys.Contains(entry.LotSerialTypeSys) ? entry.LotSerialTypeSys : null;
                                newItem.AddDate = DateTime.Now;

                                db.ItemMaster.Add(newItem);
                                // Saving per item isolates failures: a bad row's exception is
                                // caught below without rolling back rows already saved.
                                db.SaveChanges();

                                existingItemNumbers.Add(entry.ItemNumber);
                                successCount++;
                                // Detaching after the save stops the context from tracking every
                                // imported item across a large file.
                                db.Entry(newItem).State = EntityState.Detached;
                            }
                            else
                            {
                                // Covers both items already in the table and repeats earlier in
                                // the same file.
                                result.Add("Error-Line" + (entry.RowNumber + 1).ToString(), "Item already exists");
                                failCount++;
                            }
                        }
                        catch (DbUpdateException ex)
                        {
                            // GetBaseException returns the innermost exception, so the reported
                            // text is the underlying cause rather than the DbUpdateException
                            // wrapper message.
                            var errorMsg = ex.GetBaseException().Message;
                            result.Add("Error-Line" + (entry.RowNumber + 1).ToString(), errorMsg);
                            failCount++;
                            // Removing and detaching the failed entity keeps it out of the next
                            // item's SaveChanges, which would otherwise try it again and fail that
                            // row too.
                            if (newItem != null) db.ItemMaster.Remove(newItem);
                            db.Entry(newItem).State = EntityState.Detached;
                        }
                        catch (Exception ex)
                        {
                            var errorMsg = ex.Message;
                            result.Add("Error-Line" + (entry.RowNumber + 1).ToString(), errorMsg);
                            failCount++;
                            if (newItem != null) db.ItemMaster.Remove(newItem);
                            db.Entry(newItem).State = EntityState.Detached;
                        }
                    }

                    // Attempted counts every row index after the header, including blank rows and
                    // rows that threw during parsing, so Imported plus Rejected can be less than
                    // Attempted.
                    result.Add("Success", "Records Attempted: " + rowCount + "\nRecords Imported: " + successCount + "\nRecords Rejected: " + failCount);
                    return result;
                }
            }
            catch (Exception e)
            {
                // Any exception outside the per-row handlers ends the import, and entries already
                // in the result and items already saved are kept.
                result.Add("ERROR", "An unforseen error occurred.\nError Message: " + e.Message);
                return result;
            }
        }

        #region Definition Classes

        /// <summary>
        /// Staging record for one parsed row. RowNumber holds the zero-based sheet index used for
        /// error keys, Run never sets the audit and ID members, and NotMapped keeps Entity
        /// Framework from mapping the class.
        /// </summary>
        [NotMapped]
        private class ItemRow : IItemMaster<TKey>
        {
            public int RowNumber { get; set; }

            public DateTime? AddDate { get; set; }
            public string AddUser { get; set; }
            public decimal AverageCost { get; set; }
            public DateTime? ChangeDate { get; set; }
            public string ChangeUser { get; set; }
            public TKey? DefaultSupplierCompanyID { get; set; }
            public bool FreightItem { get; set; }
            public TKey IDItemMaster { get; set; }
            public string ItemDescription { get; set; }
            public string ItemGroupCode { get; set; }
            public string ItemNumber { get; set; }
            public string ItemTypeCode { get; set; }
            public decimal LastCost { get; set; }
            public string LotSerialTypeSys { get; set; }
            public bool Purchasable { get; set; }
            public decimal ReorderQuantity { get; set; }
            public decimal SafetyStock { get; set; }
            public bool Sellable { get; set; }
            public decimal StandardCost { get; set; }
            public decimal StandardPrice { get; set; }
            public bool Stocking { get; set; }
            public bool Taxable { get; set; }
            public string UnitOfMeasureCode { get; set; }
            public string UPC { get; set; }
            public decimal Weight { get; set; }
        }

        /// <summary>
        /// Sample-value template given to the base class; its supplier ID is an int? whatever TKey
        /// is.
        /// </summary>
        [NotMapped]
        public class InventoryColumnFormat : IColumnFormatTemplate
        {
            public string ItemNumber { get; set; }
            public string ItemDescription { get; set; }
            public decimal StandardCost { get; set; }
            public decimal AverageCost { get; set; }
            public decimal LastCost { get; set; }
            public decimal StandardPrice { get; set; }
            public string ItemGroupCode { get; set; }
            public bool Stocking { get; set; }
            public bool Taxable { get; set; }
            public bool FreightItem { get; set; }
            public bool Purchasable { get; set; }
            public bool Sellable { get; set; }
            public string ItemTypeCode { get; set; }
            public string UnitOfMeasureCode { get; set; }
            public string UPC { get; set; }
            public decimal Weight { get; set; }
            public int? DefaultSupplierCompanyID { get; set; }
            public decimal SafetyStock { get; set; }
            public decimal ReorderQuantity { get; set; }
            public string LotSerialTypeSys { get; set; }
        }
        #endregion
    }
}
