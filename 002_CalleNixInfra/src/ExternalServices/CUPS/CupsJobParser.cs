/*
 * Fills a print job's page counts, duplex, quality, paper size and color mode from its PDF and its
 * CUPS option string. Pages are counted by color type first. The option string is then split into
 * key/value pairs and read twice, once against generic option names and once against the printer
 * queue's driver-specific option lists, and both passes write into one shared CupsParserResult.
 * The driver-specific pass runs second, so its values override the generic ones. LoadParserResult
 * finally copies the result onto the job and uses queue defaults for anything left unset.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.CUPS;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Infra.ExternalServices.CUPS;

/// <summary>
/// Holds what the option passes found; null means no option decided that setting.
/// </summary>
public class CupsParserResult
{
    public bool? IsDuplex { get; set; }
    public int? Dpi { get; set; }
    public ParserModels.PaperKind? PaperSize { get; set; }
    public bool? IsGrayscale { get; set; }
}

public class CupsJobParser : ICupsJobParser
{
    private readonly IFileSystem fileSystem;

    public CupsJobParser(IFileSystem fileSystem)
    {
        this.fileSystem = fileSystem;
    }

    PrintJob ICupsJobParser.Parse(PrintJob job)
    {
        ParsePages(job);
        var result = new CupsParserResult();

        var options = CupsParserUtils.ParseAdditionalOptions(job.AdditionalOptions);
        ParseGenericAdditionalOptions(options, result);
        ParseDriverSpecificAdditionalOptions(options, job.PrinterInfo.CupsQueueSettings, result);

        LoadParserResult(job, job.PrinterInfo.CupsQueueSettings, result);

        return job;
    }

    /// <summary>
    /// The counts are reset to zero first so a re-parse does not add to earlier counts. Grayscale
    /// pages count as color when the job settings say so. Any failure, including a missing PDF,
    /// leaves the fixed fallback of one mono page and no color pages.
    /// </summary>
    private void ParsePages(PrintJob job)
    {
        job.ColorPages = 0;
        job.MonoPages = 0;
        try
        {
            if (job.PdfDocument == null)
                throw new JobProcessException("PdfDocument is null");
            foreach (var page in job.PdfDocument.Pages)
            {
                switch (page.ColorType)
                {
                    case Aspose.Pdf.ColorType.Rgb:
                        job.ColorPages += 1;
                        break;
                    case Aspose.Pdf.ColorType.Grayscale:
                        if (job.Settings.GrayscaleAsColor)
                            job.ColorPages += 1;
                        else
                            job.MonoPages += 1;
                        break;
                    case Aspose.Pdf.ColorType.BlackAndWhite:
                    case Aspose.Pdf.ColorType.Undefined:
                        job.MonoPages += 1;
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            JobContext.Logger.Error("Parser error: {0}", ex.Message);
            SetDefaultPageValues(job);
        }
    }

    private static void SetDefaultPageValues(PrintJob job)
    {
        job.MonoPages = 1;
        job.ColorPages = 0;
    }

    private static void LoadParserResult(PrintJob job, CupsLocalQueueSettings cupsSettings, CupsParserResult result)
    {
        job.Duplex = result.IsDuplex ?? cupsSettings.IsDuplexByDefault;
        job.Quality = result.Dpi ?? cupsSettings.DefaultDpi;
        job.Paper = result.PaperSize ?? cupsSettings.DefaultPaperSize;
        // When grayscale applies, every page is counted as mono, using TotalPages rather than the
        // counts from ParsePages.
        if (result.IsGrayscale ?? !cupsSettings.IsColorDevice)
        {
            job.MonoPages = job.TotalPages;
            job.ColorPages = 0;
        }
    }

    private static void ParseGenericAdditionalOptions(List<Tuple<string, string>> addOptions, CupsParserResult result)
    {
        var filteredOptions = addOptions.Where(o => o != null);
        foreach (var o in filteredOptions)
        {
            if (CupsParserUtils.IsGenericDuplexKey(o.Item1))
            {
                result.IsDuplex = CupsParserUtils.IsGenericDuplexEnabled(o.Item2);
            }
            else if (CupsParserUtils.IsGenericDpiKey(o.Item1))
            {
                result.Dpi = CupsParserUtils.GetGenericDpi(o.Item2);
            }
            else if (CupsParserUtils.IsGenericPageSizeKey(o.Item1))
            {
                result.PaperSize = CupsParserUtils.GetGenericPageSize(o.Item2);
            }
        }
    }

    private static void ParseDriverSpecificAdditionalOptions(List<Tuple<string, string>> addOptions, CupsLocalQueueSettings cupsSettings, CupsParserResult result)
    {
        var hasDuplex = false;
        var hasGrayscale = false;

        var filteredOptions = addOptions.Where(o => o != null);

        foreach (var option in filteredOptions)
        {
            // Any option whose key belongs to a duplex entry marks duplex as decided. Duplex is on
            // only when the value also appears in the option list of an entry with that key, so a
            // known key with an unknown value turns duplex off.
            if (cupsSettings.DuplexOptions.Exists(d => d.Keys.Contains(option.Item1)))
            {
                hasDuplex = true;
                result.IsDuplex =
                    cupsSettings.DuplexOptions.Exists(d => d.Keys.Contains(option.Item1) && d.Options.Contains(option.Item2));
            }

            if (cupsSettings.DpiOptions.Exists(d => d.Key.Contains(option.Item1)))
            {
                var dpiSetting = cupsSettings.DpiOptions.Where(d => d.Key.Contains(option.Item1) && d.Options.Contains(option.Item2));
                if (dpiSetting.Any())
                {
                    result.Dpi = dpiSetting.First().Dpi;
                }

            }

            if (cupsSettings.GrayscaleOptions.Exists(d => d.Keys.Contains(option.Item1)))
            {
                hasGrayscale = true;
                result.IsGrayscale =
                    cupsSettings.GrayscaleOptions.Exists(d => d.Keys.Contains(option.Item1) && d.Options.Contains(option.Item2));
            }
        }

        // When no grayscale key was seen, IsGrayscale is always overwritten here. Duplex keeps a
        // value from the generic pass and falls back to the queue default only when it is still
        // null. After this method neither is null, so only Dpi and PaperSize reach the defaults in
        // LoadParserResult.
        if (!hasGrayscale)
        {
            result.IsGrayscale = !cupsSettings.IsColorByDefault;
        }

        if (!hasDuplex)
        {
            result.IsDuplex ??= cupsSettings.IsDuplexByDefault;
        }
    }

    /// <summary>
    /// Reports the PDF size with a floor of 1024, so a 300-byte file counts as 1024.
    /// </summary>
    public uint GetJobSize(PrintJob job)
    {
        return (uint)Math.Max(this.fileSystem.GetFileSize(job.CupsPdfPath), 1024);
    }
}
