// Stand-in for the organisation server: the files it hands out (label PDFs, goods images).
using System.Globalization;
using System.Text;

namespace BraroZo.Server
{
    public class LabelIn
    {
        public string article { get; set; }
        public string barcode { get; set; }
        public string title { get; set; }
        public decimal? price { get; set; }
        public decimal? old_price { get; set; }
        public int? quantity { get; set; }
    }

    static class Files
    {
        /// <summary>1×1 PNG used as every goods picture.</summary>
        public static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        /// <summary>PDF with one 58×40 mm page per label copy; text in Courier re-encoded for Cyrillic.</summary>
        public static byte[] LabelsPdf(IEnumerable<LabelIn> labels, int design)
        {
            var pages = new List<string>();
            foreach (var l in labels)
            {
                var lines = new List<(int size, string text)>();
                var title = l.title ?? "";
                for (int i = 0; i < title.Length && lines.Count < 2; i += 30)
                    lines.Add((8, title.Substring(i, Math.Min(30, title.Length - i))));
                lines.Add((16, $"{Money(l.price)} руб."));
                if (l.old_price.HasValue)
                    lines.Add((8, $"Старая цена: {Money(l.old_price)} руб."));
                lines.Add((7, $"Арт. {l.article}  ШК {l.barcode}"));
                lines.Add((7, DateTime.Today.ToString("dd.MM.yyyy")));
                var sb = new StringBuilder("BT\n");
                int y = 110;
                foreach (var (size, text) in lines)
                {
                    y -= size + 3;
                    sb.Append($"/F1 {size} Tf 1 0 0 1 8 {y} Tm ({Escape(text)}) Tj\n");
                }
                sb.Append("ET\n");
                for (int c = 0; c < Math.Max(1, l.quantity ?? 1); c++)
                    pages.Add(sb.ToString());
            }

            var objs = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => $"{4 + 2 * i} 0 R")) + $"] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /FirstChar 32 /LastChar 255 /Widths [" + string.Join(" ", Enumerable.Repeat(600, 224)) + "] /Encoding << /Type /Encoding /BaseEncoding /WinAnsiEncoding /Differences ["
                    + Differences() + "] >> >>"
            };
            for (int i = 0; i < pages.Count; i++)
            {
                objs.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 164 113] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
                objs.Add($"<< /Length {Bytes(pages[i]).Length} >>\nstream\n{pages[i]}\nendstream");
            }
            objs.Add($"<< /Title (Labels, design {design}) /Producer (BraroZo server stand-in) >>");

            var ms = new MemoryStream();
            void W(string s) { var b = Bytes(s); ms.Write(b, 0, b.Length); }
            W("%PDF-1.4\n");
            var offsets = new List<long>();
            for (int i = 0; i < objs.Count; i++)
            {
                offsets.Add(ms.Position);
                W($"{i + 1} 0 obj\n{objs[i]}\nendobj\n");
            }
            long xref = ms.Position;
            W($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets)
                W($"{o:D10} 00000 n \n");
            W($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R /Info {objs.Count} 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return ms.ToArray();
        }

        static string Money(decimal? v) => (v ?? 0).ToString("0.00", CultureInfo.InvariantCulture);

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");

        // Glyph names of the Cyrillic letters at their Windows-1251 codes (Ё 168, ё 184, № 185, А..я 192..255).
        static string Differences()
        {
            var sb = new StringBuilder("168 /afii10023 184 /afii10071 /afii61352 192");
            for (int n = 10017; n <= 10049; n++)
                if (n != 10023) sb.Append(" /afii").Append(n);
            for (int n = 10065; n <= 10097; n++)
                if (n != 10071) sb.Append(" /afii").Append(n);
            return sb.ToString();
        }

        // One byte per character in the font's encoding (Windows-1251 for Cyrillic).
        static byte[] Bytes(string s)
        {
            var b = new byte[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                b[i] = c switch
                {
                    >= 'А' and <= 'я' => (byte)(0xC0 + c - 'А'),
                    'Ё' => 0xA8,
                    'ё' => 0xB8,
                    '№' => 0xB9,
                    '«' => 0xAB,
                    '»' => 0xBB,
                    < (char)0x80 => (byte)c,
                    _ => (byte)'?'
                };
            }
            return b;
        }
    }
}
