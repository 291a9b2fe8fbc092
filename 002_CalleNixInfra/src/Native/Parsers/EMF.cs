using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.Parsers;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Infra.Native.Parsers;

/// <summary>
/// Parser for EMF spool files, through the EMF analysis of the native parser library.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
public class EMF : IEMFParser
{
    private const uint EmfSpoolVersion = 0x00010000;
    private const uint EmrHeader = 1;
    private const uint EmfSignature = 0x464D4520;
    private const int EmfSignatureOffset = 40;

    public bool IsValid(string path)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return false;
            }

            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            var header = new byte[EmfSignatureOffset + sizeof(uint)];
            int read = stream.ReadAtLeast(header, header.Length, throwOnEndOfStream: false);
            if (read < sizeof(uint))
            {
                return false;
            }

            uint firstWord = BitConverter.ToUInt32(header, 0);
            if (firstWord == EmfSpoolVersion)
            {
                return true;
            }

            return read == header.Length
                && firstWord == EmrHeader
                && BitConverter.ToUInt32(header, EmfSignatureOffset) == EmfSignature;
        }
        catch (Exception e)
        {
            JobContext.Logger.Error(e, "Could not check whether {0} is an EMF spool file", path);
            return false;
        }
    }

    public ParserResult Execute(ParserCommand cmd)
    {
        EmfAnalysis analysis;
        try
        {
            if (!EmfParserNative.AnalyzeEmfSpool(cmd.SplFilePath, out analysis))
            {
                throw new ParserException(ParserState.STATE_ERROR_UNKNOWN, $"EMF analysis failed for file {cmd.SplFilePath}");
            }
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            JobContext.Logger.Error(e, "Native EMF parser library could not be loaded");
            throw new ParserException(ParserState.STATE_ERROR_UNKNOWN, "Native EMF parser library could not be loaded", e);
        }

        int colorPages = analysis.is_mono_requested != 0 ? 0 : (int)analysis.color_pages;
        int monoPages = (int)analysis.total_pages - colorPages;
        string printerName = ReadAnsi(analysis.printer_name);

        return new ParserResult
        {
            User = cmd.UserName,
            DocumentName = cmd.DocumentName,
            PrinterName = string.IsNullOrEmpty(printerName) ? cmd.PrinterName : printerName,
            PrinterDriver = cmd.DriverName,
            PaperKind = analysis.paper_size,
            PagesMono = Math.Max(0, monoPages),
            PagesColor = colorPages,
            IsDuplex = analysis.duplex is PrintMode.Horizontal or PrintMode.Vertical,
            LastPageColor = colorPages > 0 && monoPages <= 0 ? LastPageColor.Color : LastPageColor.Mono,
            Quality = (int)Math.Max(analysis.dpi_x, analysis.dpi_y),
            Language = LanguageType.EMF,
            Copies = (int)analysis.copies,
            Multiup = 1
        };
    }

    private static string ReadAnsi(sbyte[]? buffer)
    {
        if (buffer == null)
        {
            return string.Empty;
        }

        byte[] bytes = Array.ConvertAll(buffer, b => (byte)b);
        int length = Array.IndexOf(bytes, (byte)0);
        return Encoding.Latin1.GetString(bytes, 0, length < 0 ? bytes.Length : length);
    }
}

[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
internal static class EmfParserNative
{
    /// <summary>
    /// Counts pages and reads the print settings of an EMF spool file.
    /// </summary>
    /// <param name="splFilePath">Spool file path</param>
    /// <param name="analysis">Result</param>
    /// <returns>True if success</returns>
    [DllImport("ncParser.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AnalyzeEmfSpool")]
    internal static extern bool AnalyzeEmfSpool(string splFilePath, out EmfAnalysis analysis);
}
