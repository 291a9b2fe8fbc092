/*
 * Passes a spool file with the security tag text, position, font size, layout and per-printer
 * options to the native security library and returns its success flag. It returns false instead
 * when the position is Invalid or the library can't be loaded.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Infra.Native.Conversor;

/// <summary>
/// Stamps the security tag into a spool file through the native security library.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
public class SecurityLib : ISecurityLib
{
    private const string SecurityLibName = "ncSecurity.dll";

    /// <summary>
    /// Strings go as ANSI and bools as 4-byte Win32 BOOLs; arguments are bound by position, so this
    /// parameter order must match the native export exactly.
    /// </summary>
    [DllImport(SecurityLibName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "InsertSecurity")]
    private static extern bool NativeInsertSecurity(
        string filename,
        string securityTag,
        SecPosition position,
        int fontSize,
        bool editInPlace,
        int multiup,
        bool duplex,
        LanguageType fileType,
        bool removeWhitespaceEnabled,
        int tagBorderOffset,
        int xlsInsertionMode,
        bool insertOnBlankPage);

    public bool InsertSecurity(string filename, string securityTag, SecPosition nsecPosition, int fontSize,
        bool editInPlace, int multiup, bool duplex, LanguageType fileType, bool removeWhitespaceEnabled,
        int tagBorderOffset, int xlsInsertionMode, bool insertOnBlankPage)
    {
        // Invalid is rejected before any native call, so the file is not touched.
        if (nsecPosition == SecPosition.Invalid)
        {
            JobContext.Logger.Error("Invalid security tag position for file {0}", filename);
            return false;
        }

        try
        {
            return NativeInsertSecurity(filename, securityTag, nsecPosition, fontSize, editInPlace, multiup, duplex,
                fileType, removeWhitespaceEnabled, tagBorderOffset, xlsInsertionMode, insertOnBlankPage);
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            JobContext.Logger.Error(e, "Security library {0} could not be loaded", SecurityLibName);
        }

        // Reached only after a load failure; any other exception from the call propagates to the
        // caller.
        return false;
    }
}
