// Stand-in for Aspose.Pdf (a paid library whose licence is not used here).
// It holds only the types and members this project calls and does their work with the served PDFsharp
// package: a Document opens, counts, stamps, converts and saves a PDF; a page's colour type is read from
// its content. License.SetLicense always refuses, so the project's licence check (AsposeManager.IsLoaded)
// stays false and the project itself loads no Document: the PDF features run only behind that check
// (a test that supplies job.PdfDocument). Facades.PdfViewer (printing through the Windows spooler) throws
// NotSupportedException. FontRepository.FindFont asks fontconfig (fc-scan, fc-match) for the font.

using System.Collections.ObjectModel;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    public class License
    {
        /// <summary>Always refuses: throws InvalidOperationException.</summary>
        public void SetLicense(Stream licenseStream) => throw new InvalidOperationException("No licence: stand-in");

        /// <summary>Always refuses: throws InvalidOperationException.</summary>
        public void SetLicense(string licenseName) => throw new InvalidOperationException("No licence: stand-in");
    }

    internal static class StandIn
    {
        internal static NotSupportedException NotSupported() =>
            new("Aspose.Pdf is not available: this is a stand-in without a licence.");
    }

    public class Document : IDisposable
    {
        private PdfDocument pdf;

        /// <summary>Opens the PDF file for changes.</summary>
        public Document(string filename)
        {
            pdf = PdfReader.Open(filename, PdfDocumentOpenMode.Modify);
            Pages = new PageCollection(() => pdf);
        }

        public PageCollection Pages { get; }

        public void Save(string outputFileName) => File.WriteAllBytes(outputFileName, SaveAndReopen());

        public void Save(Stream outputStream) => outputStream.Write(SaveAndReopen());

        public async Task SaveAsync(Stream outputStream, CancellationToken cancellationToken) =>
            await outputStream.WriteAsync(SaveAndReopen(), cancellationToken);

        public void Dispose() => pdf.Dispose();

        /// <summary>PDFsharp writes a document once: the bytes written are opened again, so it can still be changed and saved.</summary>
        private byte[] SaveAndReopen()
        {
            using var buffer = new MemoryStream();
            pdf.Save(buffer, false);
            var bytes = buffer.ToArray();
            pdf.Dispose();
            pdf = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
            return bytes;
        }
    }

    public class PageCollection : IEnumerable<Page>
    {
        private readonly Func<PdfDocument> pdf;

        internal PageCollection(Func<PdfDocument> pdf) => this.pdf = pdf;

        public int Count => pdf().PageCount;

        public IEnumerator<Page> GetEnumerator() => pdf().Pages.Cast<PdfPage>().Select(p => new Page(p)).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Page
    {
        internal Page(PdfPage pdfPage) => PdfPage = pdfPage;

        internal PdfPage PdfPage { get; }

        /// <summary>Rgb when the page paints in colour, Grayscale with shades of gray, BlackAndWhite with black alone.</summary>
        public ColorType ColorType => PageColors.ColorTypeOf(PdfPage);

        public void AddStamp(Stamp stamp) => stamp.Put(PdfPage);
    }

    public enum ColorType
    {
        Rgb,
        Grayscale,
        BlackAndWhite,
        Undefined,
    }

    public class RgbToDeviceGrayConversionStrategy
    {
        /// <summary>The colour operators of the page's content become their gray equivalents.</summary>
        public bool Convert(Page page) => PageColors.ConvertToGray(page.PdfPage);
    }

    /// <summary>Reads and changes the colours a page's content paints with.</summary>
    internal static class PageColors
    {
        internal static ColorType ColorTypeOf(PdfPage page)
        {
            // A page that sets no colour paints in the default black.
            var found = ColorType.BlackAndWhite;
            Scan(ContentReader.ReadContent(page), page.Elements.GetDictionary("/Resources"), ref found, 0);
            return found;
        }

        private static void Scan(CSequence content, PdfDictionary resources, ref ColorType found, int depth)
        {
            foreach (var op in content.OfType<COperator>())
            {
                var values = op.Operands.OfType<CNumber>().Select(Number).ToArray();
                switch (op.OpCode.OpCodeName)
                {
                    case OpCodeName.g or OpCodeName.G or OpCodeName.rg or OpCodeName.RG or OpCodeName.k or OpCodeName.K
                        or OpCodeName.sc or OpCodeName.SC or OpCodeName.scn or OpCodeName.SCN:
                        Raise(ref found, Classify(values));
                        break;
                    case OpCodeName.Do when op.Operands.Count == 1 && op.Operands[0] is CName name:
                        var xObject = resources?.Elements.GetDictionary("/XObject")?.Elements.GetDictionary(name.Name);
                        if (xObject?.Elements.GetName("/Subtype") == "/Image" && !xObject.Elements.GetBoolean("/ImageMask"))
                        {
                            var components = Components(xObject.Elements["/ColorSpace"], resources);
                            Raise(ref found, components > 1 ? ColorType.Rgb
                                : xObject.Elements.GetInteger("/BitsPerComponent") == 1 ? ColorType.BlackAndWhite : ColorType.Grayscale);
                        }
                        else if (xObject?.Elements.GetName("/Subtype") == "/Form" && xObject.Stream != null && depth < 10)
                        {
                            Scan(ContentReader.ReadContent(xObject.Stream.UnfilteredValue),
                                xObject.Elements.GetDictionary("/Resources") ?? resources, ref found, depth + 1);
                        }
                        break;
                }
            }
        }

        /// <summary>A colour by its components: one gray, three RGB, four CMYK.</summary>
        private static ColorType Classify(double[] values) => values.Length switch
        {
            1 => values[0] <= 0 || values[0] >= 1 ? ColorType.BlackAndWhite : ColorType.Grayscale,
            3 when values[0] == values[1] && values[1] == values[2] => Classify([values[0]]),
            4 when values[0] == 0 && values[1] == 0 && values[2] == 0 => Classify([1 - values[3]]),
            3 or 4 => ColorType.Rgb,
            _ => ColorType.BlackAndWhite,
        };

        private static void Raise(ref ColorType found, ColorType seen)
        {
            if (seen == ColorType.Rgb || (seen == ColorType.Grayscale && found == ColorType.BlackAndWhite))
                found = seen;
        }

        internal static bool ConvertToGray(PdfPage page)
        {
            var content = ContentReader.ReadContent(page);
            var resources = page.Elements.GetDictionary("/Resources");
            int fillComponents = 1, strokeComponents = 1;
            for (var i = 0; i < content.Count; i++)
            {
                if (content[i] is not COperator op) continue;
                var name = op.OpCode.OpCodeName;
                var values = op.Operands.OfType<CNumber>().Select(Number).ToArray();
                var stroke = name is OpCodeName.RG or OpCodeName.K or OpCodeName.CS or OpCodeName.SC or OpCodeName.SCN;
                switch (name)
                {
                    case OpCodeName.cs or OpCodeName.CS when op.Operands.Count == 1 && op.Operands[0] is CName space:
                        var components = Components(new PdfName(space.Name), resources);
                        if (stroke) strokeComponents = components; else fillComponents = components;
                        if (components is 3 or 4) space.Name = "/DeviceGray";
                        break;
                    case OpCodeName.rg or OpCodeName.RG or OpCodeName.k or OpCodeName.K:
                    case OpCodeName.sc or OpCodeName.SC or OpCodeName.scn or OpCodeName.SCN
                        when (stroke ? strokeComponents : fillComponents) is 3 or 4 && values.Length == op.Operands.Count:
                        var grayName = name switch { OpCodeName.rg or OpCodeName.k => "g", OpCodeName.RG or OpCodeName.K => "G", _ => name.ToString() };
                        content[i] = Gray(grayName, values);
                        break;
                }
            }
            page.Contents.ReplaceContent(content);
            return true;
        }

        /// <summary>The operator with the luminance of the RGB or CMYK values as its one operand.</summary>
        private static COperator Gray(string opName, double[] values)
        {
            var gray = values.Length == 4
                ? 1 - Math.Min(1, 0.30 * values[0] + 0.59 * values[1] + 0.11 * values[2] + values[3])
                : 0.30 * values[0] + 0.59 * values[1] + 0.11 * values[2];
            var op = OpCodes.OperatorFromName(opName);
            op.Operands.Add(new CReal { Value = Math.Round(gray, 4) });
            return op;
        }

        private static double Number(CNumber number) => number is CReal real ? real.Value : ((CInteger)number).Value;

        /// <summary>How many components a colour space has (0: a pattern or one not known here).</summary>
        private static int Components(PdfItem space, PdfDictionary resources)
        {
            if (space is PdfReference reference) space = reference.Value;
            if (space is PdfName name)
            {
                switch (name.Value)
                {
                    case "/DeviceGray" or "/CalGray" or "/G": return 1;
                    case "/DeviceRGB" or "/CalRGB" or "/RGB" or "/Lab": return 3;
                    case "/DeviceCMYK" or "/CMYK": return 4;
                }
                var named = resources?.Elements.GetDictionary("/ColorSpace")?.Elements[name.Value];
                return named == null ? 0 : Components(named, null);
            }
            if (space is PdfArray array && array.Elements.Count > 1)
            {
                switch (array.Elements.GetName(0))
                {
                    case "/ICCBased": return array.Elements.GetDictionary(1)?.Elements.GetInteger("/N") ?? 0;
                    case "/Indexed": return Components(array.Elements[1], resources);
                    case "/CalGray": return 1;
                    case "/CalRGB" or "/Lab": return 3;
                }
            }
            return 0;
        }
    }

    public enum HorizontalAlignment
    {
        None,
        Left,
        Center,
        Right,
    }

    public enum VerticalAlignment
    {
        None,
        Top,
        Center,
        Bottom,
    }

    public class Color
    {
        private Color(string name, XColor value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        internal XColor Value { get; }

        public static Color Black { get; } = new("Black", XColors.Black);
    }

    public abstract class Stamp
    {
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public double RotateAngle { get; set; }
        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }

        internal abstract void Put(PdfPage page);
    }

    public class TextStamp : Stamp
    {
        public TextStamp(string value) => Value = value;

        public string Value { get; set; }

        public Text.TextState TextState { get; } = new();

        /// <summary>
        /// Draws the text at the alignment and margins given, turned by RotateAngle (counter-clockwise, as
        /// PDF angles go) about its middle.
        /// </summary>
        internal override void Put(PdfPage page)
        {
            using var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            var font = new XFont(TextState.Font.FontName, TextState.FontSize);
            var size = gfx.MeasureString(Value, font);
            var turned = Math.Abs(RotateAngle % 180) == 90;
            var width = turned ? size.Height : size.Width;
            var height = turned ? size.Width : size.Height;
            var x = HorizontalAlignment switch
            {
                HorizontalAlignment.Left => LeftMargin + width / 2,
                HorizontalAlignment.Right => page.Width.Point - RightMargin - width / 2,
                _ => page.Width.Point / 2,
            };
            var y = VerticalAlignment switch
            {
                VerticalAlignment.Top => TopMargin + height / 2,
                VerticalAlignment.Bottom => page.Height.Point - BottomMargin - height / 2,
                _ => page.Height.Point / 2,
            };
            gfx.TranslateTransform(x, y);
            // XGraphics' y axis points down, so a counter-clockwise turn is a negative angle there.
            gfx.RotateTransform(-RotateAngle);
            var brush = new XSolidBrush((TextState.ForegroundColor ?? Color.Black).Value);
            gfx.DrawString(Value, font, brush, new XRect(-size.Width / 2, -size.Height / 2, size.Width, size.Height), XStringFormats.Center);
        }
    }
}

namespace Aspose.Pdf.Text
{
    public class Font
    {
        internal Font(string fontName) => FontName = fontName;

        public string FontName { get; }
    }

    public class TextState
    {
        public Font Font { get; set; }
        public float FontSize { get; set; }
        public Color ForegroundColor { get; set; }
    }

    public abstract class FontSource
    {
    }

    public class FolderFontSource : FontSource
    {
        public FolderFontSource(string folderPath) => FolderPath = folderPath;

        public string FolderPath { get; }
    }

    public class FontSourceCollection : Collection<FontSource>
    {
    }

    /// <summary>
    /// Fonts are looked up in the folders of Sources and, once LoadFonts ran, in the system font folders.
    /// PDFsharp embeds TrueType fonts only, so only those are found.
    /// </summary>
    public static class FontRepository
    {
        private static readonly string[] SystemFolders = ["/usr/share/fonts", "/usr/local/share/fonts"];
        private static bool systemFontsLoaded;

        static FontRepository() => PdfSharp.Fonts.GlobalFontSettings.FontResolver = FileFontResolver.Instance;

        public static FontSourceCollection Sources { get; } = new();

        public static void LoadFonts() => systemFontsLoaded = true;

        public static void ReloadFonts() { }

        /// <summary>
        /// The font of that family, or else the first one of fontconfig's substitutes for it (Courier: its
        /// metric-compatible faces); throws when the folders hold none.
        /// </summary>
        public static Font FindFont(string fontName)
        {
            var folders = Sources.OfType<FolderFontSource>().Select(s => s.FolderPath)
                .Concat(systemFontsLoaded ? SystemFolders : []).Where(Directory.Exists).ToList();
            var faces = (folders.Count == 0 ? [] : FontConfig("fc-scan", ["--format", "%{family[0]}|%{style[0]}|%{fontformat}|%{file}\n", .. folders]))
                .Select(line => line.Split('|')).Where(f => f.Length == 4 && f[2] == "TrueType").ToList();
            var families = FontConfig("fc-match", ["-s", "--format", "%{family[0]}\n", fontName]).Prepend(fontName);
            foreach (var family in families)
            {
                var face = faces.Where(f => f[0].Equals(family, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => f[1] is "Regular" or "Book" ? 0 : 1).FirstOrDefault();
                if (face != null)
                {
                    FileFontResolver.Instance.Files[face[0]] = face[3];
                    return new Font(face[0]);
                }
            }
            throw new InvalidOperationException($"Font {fontName} was not found");
        }

        private static List<string> FontConfig(string program, IEnumerable<string> arguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo(program) { RedirectStandardOutput = true };
            foreach (var argument in arguments) start.ArgumentList.Add(argument);
            using var process = System.Diagnostics.Process.Start(start)!;
            var lines = process.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
            process.WaitForExit();
            return lines;
        }
    }

    /// <summary>Hands PDFsharp the font files that FindFont found, by family name.</summary>
    internal class FileFontResolver : PdfSharp.Fonts.IFontResolver
    {
        public static FileFontResolver Instance { get; } = new();

        public System.Collections.Concurrent.ConcurrentDictionary<string, string> Files { get; } = new(StringComparer.OrdinalIgnoreCase);

        public PdfSharp.Fonts.FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            Files.ContainsKey(familyName) ? new PdfSharp.Fonts.FontResolverInfo(familyName) : null;

        public byte[] GetFont(string faceName) => File.ReadAllBytes(Files[faceName]);
    }
}

namespace Aspose.Pdf.Printing
{
    public enum Duplex
    {
        Default,
        Simplex,
        Vertical,
        Horizontal,
    }

    public class PrinterSettings
    {
        public string PrinterName { get; set; }
        public Duplex Duplex { get; set; }
        public short Copies { get; set; } = 1;
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfViewer : IDisposable
    {
        public string PrinterJobName { get; set; }
        public int Resolution { get; set; }

        public void BindPdf(string srcFile) => throw StandIn.NotSupported();

        public void PrintDocumentWithSettings(Printing.PrinterSettings printerSettings) => throw StandIn.NotSupported();

        public void Close() { }

        public void Dispose() { }
    }
}
