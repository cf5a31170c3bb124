/*
 * Imports general ledger accounts from the first sheet of an .xlsx workbook and reports the
 * outcome as a string dictionary. Run checks the header row, then validates each data row against
 * the subcategory codes and categories in the database, collecting the rows that pass in a list. A
 * second pass saves each collected row on its own and skips account numbers that already exist or
 * were saved earlier from the same file. Error entries are keyed by the spreadsheet's one-based
 * row number, and a final "Success" entry holds the counts.
 */
using Talrenia.Accounting.Data;
using Talrenia.Common.Excel;
using Talrenia.Common.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Talrenia.Accounting.Helpers.GL
{
    public abstract class BaseGLAccountImportLogic<TKey> : ImportBase
        where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Context used both to validate rows and to save them; each saved entity is detached
        /// afterwards so the context stops tracking it.
        /// </summary>
        private readonly IAccountingDbContext<TKey> db;

        /// <summary>
        /// The template's properties run from AccountNumber to BudgetAmount, in the same order as
        /// cell indexes 0 to 7 that Run reads, so adding or moving a column means changing both
        /// places.
        /// </summary>
        public BaseGLAccountImportLogic(IAccountingDbContext<TKey> db)
            : base(new GLAccountColumnFormat
            {
                AccountNumber = 0,
                Segment1 = "EXAMPLE",
                Segment2 = "EXAMPLE",
                Description = "EXAMPLE DESCRIPTION",
                GLCategorySys = "None",
                GLSubcategoryCode = "GL SUBCATEGORY",
                Active = false,
                BudgetAmount = 9.99M
            })
        {
            this.db = db;
        }

        /// <summary>
        /// Returns a dictionary instead of throwing: "Format" for a header mismatch, "Error-LineN"
        /// for each rejected row, "Success" with counts, or "ERROR" for a failure outside the row
        /// handling. Disposing the reader also closes the caller's stream.
        /// </summary>
        public override Dictionary<string, string> Run(Stream file)
        { 
            Dictionary<string, string> res = new Dictionary<string, string>();

            try
            {
                using (StreamReader reader = new StreamReader(file))
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook workBook = new NPOI.XSSF.UserModel.XSSFWorkbook(reader.BaseStream, false);
                    var sheet = workBook.GetSheetAt(0);
                    int worksheetLastRow = sheet.LastRowNum;
                    int rowIndex = 1; //change this if the uploaded excel file doesn't have merged cells in the header
                    int rowsImported = 0;
                    int rejectedRowsCount = 0;

                    // The header is read from row 0 and passed to the base CheckFormat; on a
                    // mismatch nothing is imported and only the "Format" entry is returned.
                    var headerRow = sheet.GetRow(0);
                    if (!this.CheckFormat(headerRow))
                    {
                        res.Add("Format", "The uploaded file does not match the required format, download the example format above");
                        return res;
                    }

                    var rowsToImport = new List<GLAccountRow>();

                    // Each pass handles one sheet row; a null row, absent from the file, is
                    // skipped with no entry and no count.
                    while (rowIndex <= worksheetLastRow)
                    {
                        try
                        {
                            var row = sheet.GetRow(rowIndex);

                            if (row != null)
                            {
                                var newRow = new GLAccountRow();
                                // A null from ParseInteger becomes 0, which the validation below
                                // rejects as a missing account number; a null budget likewise
                                // becomes 0 but is accepted.
                                newRow.AccountNumber = ParseInteger(row, 0).GetValueOrDefault();
                                newRow.Segment1 = ParseString(row, 1);
                                newRow.Segment2 = ParseString(row, 2);
                                newRow.Description = ParseString(row, 3);
                                newRow.GLCategorySys = ParseString(row, 4);
                                newRow.GLSubcategoryCode = ParseString(row, 5);
                                newRow.Active = ParseBool(row, 6);
                                newRow.BudgetAmount = ParseDecimal(row, 7).GetValueOrDefault();
                                //NPOI starts at row 0 for first row   and +1 for the header row
                                newRow.RowNumber = rowIndex;

                                var sysCompare = "";
                                var codeCompare = "";
                                if (!string.IsNullOrWhiteSpace(newRow.GLCategorySys))
                                {
                                    // Normalizes for comparison, so " ab c " becomes "ABC"; a
                                    // stored code matches only if it is itself uppercase with no
                                    // spaces.
                                    sysCompare = newRow.GLCategorySys.ToUpper().Trim();
                                    sysCompare = sysCompare.Replace(" ", "");
                                }

                                if (!string.IsNullOrWhiteSpace(newRow.GLSubcategoryCode))
                                {
                                    codeCompare = newRow.GLSubcategoryCode.ToUpper().Trim();
                                    codeCompare = codeCompare.Replace(" ", "");
                                }

                                // Deferred query of the categories tied to the normalized code; it
                                // does not run here but each time Any or Where is applied to it
                                // below.
                                var subcategoryCategories = db.CodeGLSubcategory
                                    .Where(p => p.Code == codeCompare)
                                    .Select(p => new { p.GLCategorySys });

                                // A row is kept only with a nonzero account number, a description,
                                // a known subcategory code and a category belonging to that code,
                                // compared by uppercasing the stored category.
                                if (newRow.AccountNumber != 0
                                    && !string.IsNullOrWhiteSpace(newRow.Description)
                                    && db.CodeGLSubcategory.Any(p => p.Code == codeCompare)
                                    && subcategoryCategories.Any(p => p.GLCategorySys.ToUpper() == sysCompare))
                                {
                                    // Replaces the typed category with the stored spelling, so the
                                    // categories.Contains check during saving matches it exactly.
                                    newRow.GLCategorySys = subcategoryCategories.Where(p => p.GLCategorySys.ToUpper() == sysCompare).Select(p => p.GLCategorySys).FirstOrDefault();
                                    // The matched code is kept the same way, so the save looks up
                                    // the code that passed validation.
                                    newRow.GLSubcategoryCode = codeCompare;
                                    rowsToImport.Add(newRow);
                                }
                                else
                                {
                                    var errors = "";
                                    // Each failing check appends its own message, so one row can
                                    // report several problems in a single entry.
                                    if (!db.CodeGLSubcategory.Any(p => p.Code == codeCompare) || string.IsNullOrWhiteSpace(newRow.GLSubcategoryCode)) errors += " Enter a valid Subcategory Code. ";
                                    if (newRow.AccountNumber == 0) errors += " A Numeric value for Account Number is required. ";
                                    if (string.IsNullOrWhiteSpace(newRow.GLCategorySys) || !subcategoryCategories.Any(p => p.GLCategorySys.ToUpper() == sysCompare))
                                    {
                                        errors += " Enter a valid Category Sys Value. ";
                                    }

                                    if (string.IsNullOrWhiteSpace(newRow.Description)) errors += " Description is Required. ";
                                    // rowIndex is zero-based, so adding 1 gives the row number
                                    // shown in the spreadsheet: rowIndex 1 is reported as
                                    // "Error-Line2".
                                    res.Add("Error-Line" + (rowIndex + 1), errors);
                                    rejectedRowsCount += 1;
                                }

                            }

                            rowIndex++;// Please do not remove this line - if there is an error in the import we need this counter to increment or it will be stuck in a loop
                        }
                        catch (Exception ex)
                        {
                            var message = ex.Message;
                            // The prefix increment forms the same one-based key as a validation
                            // rejection and also moves the loop past the failing row, because the
                            // increment at the end of the try was skipped.
                            res.Add("Error-Line" + ++rowIndex, message);
                        }
                    }

                    // Loaded once before saving and extended as rows are saved, so a second row
                    // with the same account number in the file is rejected as already existing.
                    var accountNumbers = db.GLAccount.Select(i => i.AccountNumber).ToList();
                    var categories = db.SysGLCategory.Select(i => i.SysValue).ToList();
                    foreach (var i in rowsToImport)
                    {
                        IGLAccount<TKey> glaccount = null;
                        try
                        {
                            if (!accountNumbers.Contains(i.AccountNumber))
                            {
                                glaccount = db.GLAccount.New();
                                glaccount.AccountNumber = i.AccountNumber;
                                glaccount.Segment1 = i.Segment1;
                                glaccount.Segment2 = i.Segment2;
                                glaccount.Description = i.Description;
                                // A category not found among the stored SysValue entries is stored
                                // as null instead of failing the row.
                                glaccount.GLCategorySys = !string.IsNullOrWhiteSpace(i.GLCategorySys) && categories.Contains(i.GLCategorySys) ? i.GLCategorySys : null;
                                // This uses the code matched during validation, and also accepts
                                // a match on Description. If nothing matches, reading Code throws,
                                // the general catch below takes it, and the row is rejected.
                                glaccount.GLSubcategoryCode = !string.IsNullOrWhiteSpace(i.GLSubcategoryCode) ? db.CodeGLSubcategory.Where(a => a.Code == i.GLSubcategoryCode || a.Description == i.GLSubcategoryCode).FirstOrDefault().Code : null;
                                glaccount.Active = i.Active;
                                glaccount.BudgetAmount = i.BudgetAmount;
                                db.GLAccount.Add(glaccount);
                                // Saving each row separately means a database error fails only
                                // that row, and the rows saved before it stay saved.
                                db.SaveChanges();
                                accountNumbers.Add(i.AccountNumber);
                                rowsImported += 1;
                                // Detaching keeps later SaveChanges calls from including this
                                // already saved entity.
                                db.Entry(glaccount).State = EntityState.Detached;
                            }
                            else
                            {
                                res.Add("Error-Line" + (i.RowNumber + 1), "Account already exists");
                                rejectedRowsCount += 1;
                            }

                        }
                        catch (DbUpdateException ex)
                        {
                            // GetBaseException takes the innermost exception, whose message is
                            // usually more specific than the update wrapper's.
                            var errMessage = ex.GetBaseException().Message;
                            res.Add("Error-Line" + (i.RowNumber + 1), errMessage);
                            rejectedRowsCount += 1;
                            // Removing the unsaved entity keeps the next row's SaveChanges from
                            // trying to insert it again.
                            if (glaccount != null) db.GLAccount.Remove(glaccount);
                            db.Entry(glaccount).State = EntityState.Detached;
                        }
                        catch (Exception ex)
                        {
                            var errMessage = ex.Message;
                            res.Add("Error-Line" + (i.RowNumber + 1), errMessage);
                            rejectedRowsCount += 1;
                            if (glaccount != null) db.GLAccount.Remove(glaccount);
                            db.Entry(glaccount).State = EntityState.Detached;
                        }

                    }

                    // Attempted is LastRowNum, the zero-based index of the last row: a header plus
                    // ten data rows gives 10. It counts sheet rows including absent ones, and rows
                    // whose parsing threw are not in the rejected count, so imported plus rejected
                    // can be lower.
                    res.Add("Success", "Records Attempted: " + worksheetLastRow + "\nRecords Imported: " + rowsImported + "\nRecords Rejected: " + rejectedRowsCount);
                    return res;
                }
            }
            catch(Exception e)
            {
                // Row entries added before the failure stay in the dictionary next to "ERROR", and
                // no "Success" counts are added.
                res.Add("ERROR", "An unforseen error occurred.\nError Message: " + e.Message);
                return res;
            }
           

        }

        /// <summary>
        /// In-memory holder for one parsed row, which NotMapped keeps Entity Framework from
        /// treating as an entity. RowNumber keeps the zero-based sheet index so that errors raised
        /// while saving are keyed to the same spreadsheet row as validation errors.
        /// </summary>
        [NotMapped]
        class GLAccountRow : IGLAccount<TKey>
        {
            public int RowNumber { get; set; }
            public int AccountNumber { get; set; }
            public bool Active { get; set; }
            public DateTime? AddDate { get; set; }
            public string AddUser { get; set; }
            public decimal BudgetAmount { get; set; }
            public DateTime? ChangeDate { get; set; }
            public string ChangeUser { get; set; }
            public string Description { get; set; }
            public string GLCategorySys { get; set; }
            public string GLSubcategoryCode { get; set; }
            public TKey IDGLAccount { get; set; }
            public string Segment1 { get; set; }
            public string Segment2 { get; set; }
            public int Sequence { get; set; }
        }

        /// <summary>
        /// Column template handed to the base class; its property order mirrors the cell indexes
        /// Run reads, from AccountNumber at 0 to BudgetAmount at 7.
        /// </summary>
        [NotMapped]
        public class GLAccountColumnFormat : ImportBase.IColumnFormatTemplate
        {
            public int AccountNumber { get; set; }
            public string Segment1 { get; set; }
            public string Segment2 { get; set; }
            public string Description { get; set; }
            public string GLCategorySys { get; set; }
            public string GLSubcategoryCode { get; set; }
            public bool Active { get; set; }
            public decimal BudgetAmount { get; set; }
        }
    }
}
