/*
 * Plain option bag for a parser run: spool file path, printer, user, document and driver names,
 * and tuning options. Nullable members have no default, so an unset option stays null instead of
 * becoming false or zero. Unlike ParserDto it carries no version or domain, and it does not
 * sanitize text.
 */
namespace CalleNix.Domain.Models.ParserModels;

public class ParserCommand
{
    public string SplFilePath { get; set; } = string.Empty;
    public string PrinterName { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string DocumentName { get; set; } = string.Empty;
    public string DriverName { get; set; } = string.Empty;
    public string ForceColor { get; set; } = string.Empty;
    public string SeparatorFile { get; set; } = string.Empty;
    public bool? DisableDuplexAdjust { get; set; }
    public bool? EliminateLastBlankPage { get; set; }
    public bool? EnableLargePaper { get; set; }
    public bool? GrayscaleAsColor { get; set; }
    public bool? VeryDocScriptParser { get; set; }
    public bool? EnablePostScriptInterpreter { get; set; }
    public bool? EnablePostScriptMultiThreading { get; set; }
    public bool? PclVeryDocScriptParser { get; set; }
    public int? PrinterGrayscaleAsColor { get; set; }
    public int? MaxTimeAnalyzeFile { get; set; }
}
