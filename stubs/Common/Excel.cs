// Replacement of the maker's Talrenia.Common.Excel module: the base of the spreadsheet imports,
// which checks the header row against a column template and reads typed cells (NPOI).
using NPOI.SS.UserModel;

namespace Talrenia.Common.Excel;

public abstract class ImportBase
{
    /// <summary>A class whose public properties, in declaration order, name the sheet's columns.</summary>
    public interface IColumnFormatTemplate { }

    protected IColumnFormatTemplate ColumnFormat { get; }

    protected ImportBase(IColumnFormatTemplate columnFormat)
    {
        ColumnFormat = columnFormat;
    }

    public abstract Dictionary<string, string> Run(Stream file);

    /// <summary>True when the header cells hold the template's property names in order.</summary>
    public virtual bool CheckFormat(IRow headerRow)
    {
        if (headerRow == null) return false;
        var names = ColumnFormat.GetType().GetProperties().Select(p => p.Name).ToList();
        for (int i = 0; i < names.Count; i++)
        {
            if (!string.Equals(ParseString(headerRow, i)?.Trim(), names[i], StringComparison.OrdinalIgnoreCase)) return false;
        }
        return true;
    }

    public virtual string ParseString(IRow row, int column)
    {
        var cell = row?.GetCell(column);
        if (cell == null) return null;
        var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
        switch (type)
        {
            case CellType.String: return cell.StringCellValue;
            case CellType.Numeric: return cell.NumericCellValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            case CellType.Boolean: return cell.BooleanCellValue ? "TRUE" : "FALSE";
            default: return null;
        }
    }

    public virtual decimal? ParseDecimal(IRow row, int column)
    {
        var cell = row?.GetCell(column);
        if (cell != null && (cell.CellType == CellType.Numeric || cell.CellType == CellType.Formula && cell.CachedFormulaResultType == CellType.Numeric))
            return (decimal)cell.NumericCellValue;
        return decimal.TryParse(ParseString(row, column), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : null;
    }

    public virtual int? ParseInteger(IRow row, int column)
    {
        var value = ParseDecimal(row, column);
        return value.HasValue && value.Value == decimal.Truncate(value.Value) ? (int)value.Value : null;
    }

    public virtual bool ParseBool(IRow row, int column)
    {
        var cell = row?.GetCell(column);
        if (cell != null && cell.CellType == CellType.Boolean) return cell.BooleanCellValue;
        var text = ParseString(row, column)?.Trim();
        return text != null && (text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("yes", StringComparison.OrdinalIgnoreCase) || text == "1");
    }

    public virtual TKey? ParseKey<TKey>(IRow row, int column) where TKey : struct
    {
        var text = ParseString(row, column)?.Trim();
        if (string.IsNullOrEmpty(text)) return null;
        try
        {
            return (TKey)System.ComponentModel.TypeDescriptor.GetConverter(typeof(TKey)).ConvertFromInvariantString(text)!;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
