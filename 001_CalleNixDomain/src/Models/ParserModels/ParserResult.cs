/*
 * Holds what the parser found in a job: who sent it, which printer and driver, paper, mono and
 * color page counts, duplex, quality, language, copies and multiup. It is excluded from code
 * coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models.ParserModels;

[ExcludeFromCodeCoverage]
public class ParserResult
{
    public string Domain { get; set; } = string.Empty;
    public string User { get; set; } = string.Empty;
    public string DocumentName { get; set; } = string.Empty;
    public string PrinterName { get; set; } = string.Empty;
    public string PrinterDriver { get; set; } = string.Empty;
    public PaperKind PaperKind { get; set; }
    public int PagesMono { get; set; }
    public int PagesColor { get; set; }
    public bool IsDuplex { get; set; }
    public LastPageColor LastPageColor { get; set; }    
    /// <summary>
    /// Computed, not stored: true only when LastPageColor equals Color, and any other value gives
    /// false.
    /// </summary>
    public bool LastPageIsColor => LastPageColor == LastPageColor.Color;
    public int Quality { get; set; }
    public LanguageType Language { get; set; }
    public int Copies { get; set; }
    public int Multiup { get; set; }
}
