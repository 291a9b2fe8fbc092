/*
 * Serializable data contract named "parser" that carries a parser request's names, file, user and
 * nullable tuning options under camelCase member names. Printer name, driver and document name are
 * cleaned on every assignment. The other strings, File, Domain, User, ForceColor and
 * SeparatorFile, are stored exactly as given. The class is excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CalleNix.Domain.Commons;

namespace CalleNix.Domain.Models.ParserModels;

[ExcludeFromCodeCoverage]
[DataContract(Name = "parser")]
public class ParserDto
{
    /// <summary>
    /// Backing fields for the three cleaned properties; they start as empty strings.
    /// </summary>
    private string printerName = string.Empty;
    private string driver = string.Empty;
    private string documentName = string.Empty;

    [DataMember(Name = "version")] public int Version { get; set; }

    [DataMember(Name = "printerName")]
    public string PrinterName
    {
        get => printerName;
        // Every assignment, including one a serializer makes through this property, passes through
        // RemoveControlChars, so reads return the cleaned text, never the raw input.
        set => printerName = TextSanitizer.RemoveControlChars(value);
    }

    [DataMember(Name = "printerDriver")]
    public string Driver
    {
        get => driver;
        // The same cleaning as PrinterName, applied to the driver name serialized as
        // "printerDriver".
        set => driver = TextSanitizer.RemoveControlChars(value);
    }

    [DataMember(Name = "file")] public string File { get; set; } = string.Empty;

    [DataMember(Name = "doc")]
    public string DocumentName
    {
        get => documentName;
        // The same cleaning, applied to the document name serialized as "doc".
        set => documentName = TextSanitizer.RemoveControlChars(value);
    }

    [DataMember(Name = "domain")] public string Domain { get; set; } = string.Empty;

    [DataMember(Name = "user")] public string User { get; set; } = string.Empty;

    [DataMember(Name = "disableDuplexAdjust")]
    public bool? DisableDuplexAdjust { get; set; }

    [DataMember(Name = "eliminateLastBlankPage")]
    public bool? EliminateLastBlankPage { get; set; }

    [DataMember(Name = "enableLargePaper")]
    public bool? EnableLargePaper { get; set; }

    /// <summary>
    /// An integer, unlike the boolean GrayscaleAsColor below; the two are separate members.
    /// </summary>
    [DataMember(Name = "printerGrayscaleAsColor")]
    public int? PrinterGrayscaleAsColor { get; set; }

    [DataMember(Name = "grayscaleAsColor")]
    public bool? GrayscaleAsColor { get; set; }

    [DataMember(Name = "veryDocScriptParser")]
    public bool? VeryDocScriptParser { get; set; }

    [DataMember(Name = "enablePostScriptInterpreter")]
    public bool? EnablePostScriptInterpreter { get; set; }

    [DataMember(Name = "enablePostScriptMultiThreading")]
    public bool? EnablePostScriptMultiThreading { get; set; }

    [DataMember(Name = "pclVeryDocScriptParser")]
    public bool? PclVeryDocScriptParser { get; set; }

    [DataMember(Name = "forceColor")] public string ForceColor { get; set; } = string.Empty;

    [DataMember(Name = "separatorFile")] public string SeparatorFile { get; set; } = string.Empty;

    [DataMember(Name = "maxTimeAnalyzeFile")]
    public int? MaxTimeAnalyzeFile { get; set; }
}
