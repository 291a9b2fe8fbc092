// Stand-in for Aspose.Pdf (a paid library whose licence is not used here).
// It holds only the types and members this project calls. License.SetLicense always refuses, so
// the project's licence check stays false and the PDF features stay off. Members that would need
// the real PDF engine throw NotSupportedException; font setup calls do nothing, because the
// project runs them in a constructor outside the licence check.

using System.Collections.ObjectModel;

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
        /// <summary>Always throws NotSupportedException: no PDF can be loaded here.</summary>
        public Document(string filename) => throw StandIn.NotSupported();

        public PageCollection Pages { get; } = new();

        public void Save(string outputFileName) => throw StandIn.NotSupported();

        public void Save(Stream outputStream) => throw StandIn.NotSupported();

        public Task SaveAsync(Stream outputStream, CancellationToken cancellationToken) => throw StandIn.NotSupported();

        public void Dispose() { }
    }

    public class PageCollection : IEnumerable<Page>
    {
        public int Count => 0;

        public IEnumerator<Page> GetEnumerator() => Enumerable.Empty<Page>().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Page
    {
        public ColorType ColorType => throw StandIn.NotSupported();

        public void AddStamp(Stamp stamp) => throw StandIn.NotSupported();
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
        public bool Convert(Page page) => throw StandIn.NotSupported();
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
        private Color(string name) => Name = name;

        public string Name { get; }

        public static Color Black { get; } = new("Black");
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
    }

    public class TextStamp : Stamp
    {
        public TextStamp(string value) => Value = value;

        public string Value { get; set; }

        public Text.TextState TextState { get; } = new();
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

    /// <summary>Font setup does nothing here; FindFont cannot resolve fonts.</summary>
    public static class FontRepository
    {
        public static FontSourceCollection Sources { get; } = new();

        public static void LoadFonts() { }

        public static void ReloadFonts() { }

        public static Font FindFont(string fontName) => throw StandIn.NotSupported();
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
