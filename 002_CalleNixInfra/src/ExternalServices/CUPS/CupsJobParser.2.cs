/*
 * Fills a PrintJob's page counts, duplex, quality and paper from its PDF and its CUPS additional
 * options. Parse first counts color and mono pages, then collects option values into a
 * CupsParserResult. Generic keys are read before the queue's driver-specific keys, so the latter
 * win. Each value, or the queue default where it is still null, is then copied onto the job, and
 * grayscale jobs have every page counted as mono. The same job instance is changed and returned.
 */
using Aspose.Pdf;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.CUPS;
using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Infra.ExternalServices.CUPS;

/// <summary>
/// Null in any property means no option set that value, leaving the queue default to fill it.
/// </summary>
public class CupsParserResult
{
    public bool? IsDuplex { get; set; } = null;
    public int? Dpi { get; set; } = null;
    public PaperKind? PaperSize { get; set; } = null;
    public bool? IsGrayscale { get; set; } = null;
}

public class CupsJobParser(IFileSystem fileSystem) : ICupsJobParser
{
    private readonly IFileSystem fileSystem = fileSystem;

    PrintJob ICupsJobParser.Parse(PrintJob job)
    {
        ParsePages(job);

        var result = new CupsParserResult();

        var addOptions = CupsParserUtils.ParseAdditionalOptions(job.AdditionalOptions);
        ParseGenericAdditionalOptions(addOptions, result);
        ParseDriverSpecificAdditionalOptions(addOptions, job.PrinterInfo.CupsQueueSettings, result);
        LoadParserResult(job, job.PrinterInfo.CupsQueueSettings, result);
        return job;
    }

    #region Private Methods

    private void ParsePages(PrintJob job)
    {
        // Counts are reset so repeated parsing does not add to old values. Any error, including a
        // missing PDF, leaves the job as one mono page and no color pages.
        job.ColorPages = 0;
        job.MonoPages = 0;
        try
        {
            if (job.PdfDocument is null)
            {
                throw new JobProcessException("PdfDocument is null");
            }

            foreach (var page in job.PdfDocument.Pages)
            {
                var colorType = page.ColorType;

                switch (colorType)
                {
                    case ColorType.Rgb:
                        job.ColorPages++;
                        break;
                    case ColorType.Grayscale:
                        if (job.Settings.GrayscaleAsColor)
                            job.ColorPages++;
                        else
                            job.MonoPages++;
                        break;
                    case ColorType.BlackAndWhite:
                    case ColorType.Undefined:
                        job.MonoPages++;
                        break;
                }
            }
        }
        catch (Exception e)
        {
            JobContext.Logger.Error("Parser error: {0}", e.Message);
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

        // Runs after ParsePages, so a grayscale result overrides the color count: MonoPages takes
        // TotalPages and ColorPages drops to zero.
        if ((result.IsGrayscale ?? !cupsSettings.IsColorDevice))
        {
            job.MonoPages = job.TotalPages;
            job.ColorPages = 0;
        }
    }

    private static void ParseGenericAdditionalOptions(List<Tuple<string, string>> addOptions, CupsParserResult result)
    {
        // Options are read in order, so a key repeated later in the string overwrites the earlier
        // value.
        foreach (var option in addOptions.Where(o => o != null))
        {
            if (CupsParserUtils.IsGenericDuplexKey(option.Item1))
            {
                result.IsDuplex = CupsParserUtils.IsGenericDuplexEnabled(option.Item2);
            }
            else if (CupsParserUtils.IsGenericDpiKey(option.Item1))
            {
                result.Dpi = CupsParserUtils.GetGenericDpi(option.Item2);
            }
            else if (CupsParserUtils.IsGenericPageSizeKey(option.Item1))
            {
                result.PaperSize = CupsParserUtils.GetGenericPageSize(option.Item2);
            }
        }
    }

    private static void ParseDriverSpecificAdditionalOptions(List<Tuple<string, string>> addOptions,
        CupsLocalQueueSettings cupsSettings, CupsParserResult result)
    {
        var duplexFound = false;
        var grayscaleFound = false;

        foreach (var option in addOptions.Where(o => o != null))
        {
            // A known duplex key decides duplex on its own. If its value is listed with it, duplex
            // is on; otherwise it is off, overriding any generic duplex value. A later matching
            // option overwrites an earlier one.
            if (cupsSettings.DuplexOptions.Exists(d =>
                    d.Keys.Contains(option.Item1)))
            {
                duplexFound = true;
                result.IsDuplex = cupsSettings.DuplexOptions.Exists(d =>
                    d.Keys.Contains(option.Item1) && d.Options.Contains(option.Item2));
            }

            if (cupsSettings.DpiOptions.Exists(d =>
                    d.Key.Contains(option.Item1)))
            {
                // Unlike duplex and grayscale, a known DPI key with an unlisted value leaves the
                // earlier DPI, generic or driver-specific, unchanged; the first listed match gives
                // the DPI.
                var matchOptions = cupsSettings.DpiOptions.Where(d =>
                    d.Key.Contains(option.Item1) && d.Options.Contains(option.Item2));

                if (matchOptions.Any())
                {
                    result.Dpi = matchOptions.First().Dpi;
                }
            }

            if (cupsSettings.GrayscaleOptions.Exists(d =>
                    d.Keys.Contains(option.Item1)))
            {
                grayscaleFound = true;
                result.IsGrayscale = cupsSettings.GrayscaleOptions.Exists(d =>
                    d.Keys.Contains(option.Item1) && d.Options.Contains(option.Item2));
            }
        }

        // Without a grayscale key the queue's color default decides, so a queue that is not
        // colored by default makes the job grayscale.
        if (!grayscaleFound)
        {
            result.IsGrayscale = !cupsSettings.IsColorByDefault;
        }

        // A generic duplex option found earlier is kept.
        if (!duplexFound)
        {
            result.IsDuplex ??= cupsSettings.IsDuplexByDefault;
        }
    }

    #endregion

    #region Get Job Size

    /// <summary>
    /// Gets the file size of a print job.
    /// </summary>
    public uint GetJobSize(PrintJob job)
    {
        // The size is never below 1024, so a 300-byte PDF reports 1024.
        return (uint)Math.Max(fileSystem.GetFileSize(job.CupsPdfPath), 1024);
    }

    #endregion
}
