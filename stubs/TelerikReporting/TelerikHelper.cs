// Stand-in for the maker's report renderer (Talrenia.TelerikReporting over Telerik Reporting).
// The renderer is not rebuilt: RenderReport returns a small valid PDF whose text names the report
// and its parameter values.
using System.Text;
using Telerik.Reporting;

namespace Talrenia.TelerikReporting;

public interface ITelerikHelper
{
    Task<byte[]> RenderReport(string reportName, ParameterCollection parameters, string format);
}

public class TelerikHelper : ITelerikHelper
{
    public Task<byte[]> RenderReport(string reportName, ParameterCollection parameters, string format)
    {
        var lines = new List<string> { "Report: " + reportName };
        lines.AddRange(parameters.Select(p => p.Key + " = " + p.Value));
        var text = new StringBuilder("BT /F1 12 Tf 50 780 Td 16 TL");
        foreach (var line in lines)
            text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '");
        text.Append(" ET");
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            $"<< /Length {Encoding.ASCII.GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream"
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = Encoding.ASCII.GetByteCount(pdf.ToString());
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Task.FromResult(Encoding.ASCII.GetBytes(pdf.ToString()));
    }
}
