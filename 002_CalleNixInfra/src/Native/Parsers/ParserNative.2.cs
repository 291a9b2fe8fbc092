using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Infra.Native.Parsers;

/// <param name="PaperKind">Paper kind.</param>
/// <param name="PagesMono">Pages Mono.</param>
/// <param name="PagesColor">Pages Color.</param>
/// <param name="IsDuplex">Is Duplex.</param>
/// <param name="PrinterDriver">Printer driver.</param>
/// <param name="LastPageColor">Last page color.</param>
/// <param name="DomainName">Domain name.</param>
/// <param name="UserName">User name.</param>
/// <param name="DocumentName">Document name.</param>
/// <param name="Quality">Quality.</param>
/// <param name="LanguageType">Language type.</param>
/// <param name="Copies">Copies</param>
/// <param name="Multiup">Multi up</param>
/// <param name="PrinterName">Printer name</param>
[StructLayout(LayoutKind.Sequential)]
[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
internal struct ParserResultNative
{
    /// <summary>
    /// Sequential layout: field order, types and sizes must match the native result struct exactly.
    /// Reordering, adding or retyping a field shifts every later field and corrupts the data that
    /// is read.
    /// </summary>
    internal PaperKind PaperKind;
    internal int PagesMono;
    internal int PagesColor;
    /// <summary>
    /// A bool field marshals as a four-byte Win32 BOOL by default, so the native side must use a
    /// four-byte value here.
    /// </summary>
    internal bool IsDuplex;
    internal LastPageColor LastPageColor;
    /// <summary>
    /// This and the other IntPtr fields point into memory that the native result owns. Read them
    /// before FreeParserResult releases that memory, because afterwards they no longer point to
    /// valid data.
    /// </summary>
    internal IntPtr DomainName;
    internal IntPtr UserName;
    internal IntPtr DocumentName;
    internal int Quality;
    internal LanguageType LanguageType;
    internal int Copies;
    internal int Multiup;
    internal IntPtr PrinterName;
    internal IntPtr PrinterDriver;
}

/// <summary>
/// This class wraps the execution of the native parser library
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
internal static class ParserNative
{
    /// <summary>
    /// Executes the parser and returns the result through <paramref name="parserResultNative"/>
    /// </summary>
    /// <param name="cToken">Token handle</param>
    /// <param name="tags">Tags alocated</param>
    /// <param name="size">Tags buffer size</param>
    /// <param name="iv">IV values</param>
    /// <param name="moduleCaller">Calling module ID</param>
    /// <param name="parserResultNative">Result</param>
    /// <returns><see cref="ParserState"/></returns>
    [DllImport("ncParser.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ExecuteParserBooleanToken")]
    internal static extern ParserState ExecuteParser(
        IntPtr cToken,
        byte[] tags,
        int size,
        byte[] iv,
        ModuleCaller moduleCaller,
        out SafeParserResultNative parserResultNative
    );

    /// <summary>
    /// Frees the parser result resources
    /// </summary>
    /// <param name="parserResult">Parser result pointer to be freed</param>
    /// <returns>True if success</returns>
    [DllImport("ncParser.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FreeParserResult")]
    internal static extern bool FreeParserResult(IntPtr parserResult);
}
