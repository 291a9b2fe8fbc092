/*
 * Runs the native conversion of a job's spool file to mono, duplex or both, passing the job's
 * driver, language and per-printer conversion options, and returns whether the library reported
 * success. False comes back when nothing was asked, when the language has no conversion, when the
 * library reports failure or when it cannot be loaded.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Infra.Native.Conversor;

/// <summary>
/// Converts the spool file of a job to mono and/or duplex in place, through the native conversion
/// library.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
public class ConversionLib : IConversionLib
{
    private const string ConversionLibName = "ncConversion.dll";

    /// <summary>
    /// Strings are marshalled as ANSI and each bool as a 4-byte Win32 BOOL, so the native signature
    /// must take and return int-sized flags in exactly this order.
    /// </summary>
    [DllImport(ConversionLibName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ProcessConversion")]
    private static extern bool NativeProcessConversion(
        string fileName,
        string driverName,
        LanguageType languageType,
        bool convertToMono,
        bool convertToDuplex,
        bool forcedOldPclXlConversion,
        bool enableForceBlackonlyPjl,
        bool forcedPostscriptRasterConversion,
        bool configurePcl6SamsungDriver);

    public bool ProcessConversion(PrintJob job, bool convertToMono, bool convertToDuplex)
    {
        // With neither flag set there is nothing to do, and the file is left untouched.
        if (!convertToMono && !convertToDuplex)
        {
            return false;
        }

        if (!job.Language.IsConversionSupported())
        {
            JobContext.Logger.Warning("Conversion is not supported for language {0}", job.Language);
            return false;
        }

        try
        {
            JobContext.Logger.Information("Converting job {0}. Mono: {1} | Duplex: {2}", job.JobId, convertToMono, convertToDuplex);

            // The library works on the job's own spool file by name; all that comes back is the
            // success flag.
            bool converted = NativeProcessConversion(
                job.GetSPLFileName(),
                job.PrinterInfo.Driver,
                job.Language,
                convertToMono,
                convertToDuplex,
                job.Settings.ForcedOldPCLXLConversion,
                job.Settings.EnableForceBlackonlyPjl,
                job.Settings.ForcedPostscriptRasterConversion,
                job.PrinterInfo.ConfigurePcl6SamsungDriver);

            if (!converted)
            {
                JobContext.Logger.Error("Conversion library failed to convert job {0}", job.JobId);
            }

            return converted;
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            // Only load failures are caught here; any other exception from the call reaches the
            // caller.
            JobContext.Logger.Error(e, "Conversion library {0} could not be loaded", ConversionLibName);
        }

        return false;
    }
}
