using System.Globalization;
using System.Text;

namespace GallaRio.Tests;

/// <summary>
/// Writes a small PDF whose every page holds an opaque red rectangle on the left half and a half-transparent
/// (ExtGState /ca 0.5) blue one on the right half, each inset by 10 % of the page height and 5 % of its width.
/// </summary>
internal static class TestPdf
{
    public static string Write(string path, double widthPt = 200, double heightPt = 100, int pages = 1)
    {
        var objects = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            $"<< /Type /Pages /Kids [{string.Join(" ", Enumerable.Range(0, pages).Select(p => $"{3 + (2 * p)} 0 R"))}] /Count {pages} >>",
        };
        string content = F($"1 0 0 rg {0.05 * widthPt} {0.1 * heightPt} {0.4 * widthPt} {0.8 * heightPt} re f\n")
            + F($"/GS1 gs 0 0 1 rg {0.55 * widthPt} {0.1 * heightPt} {0.4 * widthPt} {0.8 * heightPt} re f\n");
        for (int p = 0; p < pages; p++)
        {
            objects.Add(F($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {widthPt} {heightPt}] /Contents {4 + (2 * p)} 0 R ")
                + "/Resources << /ExtGState << /GS1 << /Type /ExtGState /ca 0.5 >> >> >> >>");
            objects.Add($"<< /Length {content.Length} >>\nstream\n{content}endstream");
        }

        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length); // the text is ASCII: one character, one byte
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        return path;
    }

    private static string F(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);
}
