/*
 * Declares the P/Invoke entry points into the native ncParser.dll and the result struct it fills.
 * ExecuteParser is bound to the export ExecuteParserBooleanToken using cdecl and ANSI strings, and
 * hands back its result as a SafeParserResultNative; FreeParserResult takes a native pointer to
 * release such a result.
 */
using CalleNix.Domain.Models.ParserModels;
using System.Runtime.InteropServices;

namespace CalleNix.Infra.Native.Parsers;

internal static class ParserNative
{
    [DllImport("ncParser.dll", EntryPoint = "ExecuteParserBooleanToken", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ParserState ExecuteParser(nint cToken, byte[] tags, int size, byte[] iv, ModuleCaller moduleCaller, out SafeParserResultNative parserResultNative);

    [DllImport("ncParser.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern bool FreeParserResult(nint parserResult);
}

/// <summary>
/// Sequential layout means field order and types must match the native struct exactly; the nint
/// fields are native string pointers, and bool fields marshal as 4-byte values by default.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ParserResultNative
{
    internal PaperKind PaperKind;
    internal int PagesMono;
    internal int PagesColor;
    internal bool IsDuplex;
    internal LastPageColor LastPageColor;
    internal nint DomainName;
    internal nint UserName;
    internal nint DocumentName;
    internal int Quality;
    internal LanguageType LanguageType;
    internal int Copies;
    internal int Multiup;
    internal nint PrinterName;
    internal nint PrinterDriver;
}
