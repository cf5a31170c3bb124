/*
 * Builds an Excel workbook of GL accounts and returns it as bytes. Accounts are fetched from the
 * injected accounting context with a Page value of -1, then projected into flat rows with a
 * dash-joined account code. The rows are copied by reflection into a DataTable whose headers are
 * humanized property names. That table is inserted into a protected, styled worksheet whose money,
 * date and code columns get number formats, and the workbook is saved to a memory stream.
 */
using System.Data;
using System.Reflection;
using ClosedXML.Excel;
using Talrenia.Accounting.Data;
using Talrenia.Common.Extensions;
using Talrenia.Common.Types;
using Talrenia.EFCore.Helpers;

namespace Talrenia.Accounting.Helpers.GL;

public abstract class BaseGLExportLogic<TKey> where TKey : struct, IEquatable<TKey>
{
	private readonly IAccountingDbContext<TKey> db;

	public BaseGLExportLogic(IAccountingDbContext<TKey> db)
	{
		this.db = db;
	}

	public virtual async Task<byte[]> ExportGLAccounts(CancellationToken cancellationToken)
	{
		var query = await this.db.GLAccountsAsync(new
		{
			Page = -1
		}, cancellationToken).ConfigureAwait(false);

		// The projection fixes the column order GL, Name, Detail, IsDetail, IsPartialCleared,
		// Amount; for example, Element 1, Group 2, SubGroup 3 and Account 4 give GL "1-2-3-4".
		var rows = query.Data.Select(e => new
		{
			GL = $"{e.Element}-{e.Group}-{e.SubGroup}-{e.Account}",
			Name = e.Name,
			e.Detail,
			e.IsDetail,
			e.IsPartialCleared,
			e.Amount
		});

		var excelData = rows as dynamic[] ?? rows.ToArray();
		// With no rows the type falls back to object, which has no public properties, so the table
		// gets no columns.
		var recordType = excelData.Any() ? excelData.First().GetType() : typeof(object);
		var properties = recordType.GetProperties();

		// create a System.Data.DataTable out of our queried data
		var table = new DataTable();

		// Headers use the same humanized names as the cell lookups below, so the two must stay in
		// step.
		foreach (var property in properties) table.Columns.Add(property.Name.FullHumanizeCapitalized(), property.PropertyType);

		foreach (var instance in excelData)
		{
			var row = table.NewRow();
			foreach (var property in properties)
				row[property.Name.FullHumanizeCapitalized()] = instance.GetType().GetProperty(property.Name)?.GetValue(instance, null) ?? DBNull.Value;
			table.Rows.Add(row);
		}

		// generate excel from our datatable
		using var workbook = new XLWorkbook();

		var worksheet = workbook.Worksheets.Add("ACCOUNTING");

		worksheet.Protect()
			.AllowElement(XLSheetProtectionElements.AutoFilter)
			.AllowElement(XLSheetProtectionElements.EditObjects)
			.AllowElement(XLSheetProtectionElements.EditScenarios)
			.AllowElement(XLSheetProtectionElements.FormatCells)
			.AllowElement(XLSheetProtectionElements.FormatColumns)
			.AllowElement(XLSheetProtectionElements.FormatRows)
			.AllowElement(XLSheetProtectionElements.InsertColumns)
			.AllowElement(XLSheetProtectionElements.InsertHyperlinks)
			.AllowElement(XLSheetProtectionElements.InsertRows)
			.AllowElement(XLSheetProtectionElements.PivotTables)
			.AllowElement(XLSheetProtectionElements.Sort)
			.SetAllowSelectLockedCells()
			.SetAllowSelectUnlockedCells();

		var headerRow = worksheet.Row(1);
		headerRow.Style.Font.Bold = true;
		headerRow.Style.Font.FontColor = XLColor.AppleSystemWhite;
		headerRow.Style.Fill.BackgroundColor = XLColor.AppleSystemBlack;
		headerRow.Style.Border.BottomBorder = XLBorderStyleValues.Hair;
		headerRow.Style.Border.BottomBorderColor = XLColor.AppleSystemWhite;

		var topRow = worksheet.Row(2);
		topRow.Style.Border.TopBorder = XLBorderStyleValues.Hair;
		topRow.Style.Border.BottomBorder = XLBorderStyleValues.Hair;
		topRow.Style.Border.TopBorderColor = XLColor.AppleSystemWhite;
		topRow.Style.Border.BottomBorderColor = XLColor.AppleSystemWhite;
		topRow.Style.Border.LeftBorderColor = XLColor.AppleSystemWhite;
		topRow.Style.Border.RightBorderColor = XLColor.AppleSystemWhite;
		topRow.Style.Border.OutsideBorder = XLBorderStyleValues.Hair;

		// Inserting at row 2, column 1 puts the table header on row 2 and data from row 3, under
		// the styled but empty row 1.
		var xlt = worksheet.Cell(2, 1).InsertTable(table);

		// Set some properties
		var theTable = xlt.Table(0);
		theTable.ShowAutoFilter = false;
		theTable.EmphasizeFirstColumn = false;
		theTable.EmphasizeLastColumn = false;
		theTable.ShowRowStripes = true;
		theTable.ShowColumnStripes = false;

		// Format as money
		var moneyCols = new[]
		{
			6
		};

		// Row 3 is the first data row; column 6 is Amount in the projection order above, so adding
		// or reordering projected fields shifts it.
		var cellRow = 3;
		foreach (var col in moneyCols)
			worksheet.Range(cellRow, col, cellRow + rows.Count(), col)
				.Style
				.NumberFormat
				.SetFormat("#,##0.00;-#,##0.00");

		foreach (var property in properties)
		{
			if (property.PropertyType != typeof(DateTime) && property.PropertyType != typeof(DateTime?))
			{
				continue;
			}

			// The 1-based property position equals the worksheet column because the table starts
			// in column 1.
			var columnNumber = properties
				.ToList()
				.IndexOf(property) + 1;

			worksheet.Range(cellRow, columnNumber, cellRow + rows.Count(), columnNumber)
				.Style.DateFormat
				.Format = "dd/mm/yyyy";
		}

		// Set values as non-formula text by default - otherwise Excel will interpret account groupings as math formlulas
		worksheet.Range(3, 1, rows.Count() + 2, 1)
			.Style.NumberFormat.Format = "@";

		// Set values as non-formula text by default - otherwise Excel will interpret account groupings as math formlulas
		worksheet.Range(3, 2, rows.Count() + 2, 2)
			.Style.NumberFormat.Format = "@";

		// Autofit the column widths as they'll be quite small
		for (var columnNumber = 1; columnNumber <= properties.Length; columnNumber++) worksheet.Column(columnNumber).AdjustToContents();

		// save our excel into a memory stream and return it to client
		using var stream = new MemoryStream();
		workbook.SaveAs(stream);
		// ToArray copies the whole buffer whatever the stream position is after saving.
		var content = stream.ToArray();

		return content;
	}
}
