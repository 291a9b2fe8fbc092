/*
 * Rewrites a print job's additional CUPS options to force mono output, duplex output, or both,
 * according to the job's policies. ConvertCupsJob threads a single options string by ref through
 * the mono step and then the duplex step and stores the result in ConvertedJobOptions. Each step
 * first strips every known option key, from the queue's conversion settings plus fixed lists, and
 * then appends its own commands. The mono step also converts the PDF pages to grayscale in place.
 * Each step reports failure through the conversion helper's error messages.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalleNix.Domain.Features.Policies.Conversion;

public class CupsJobConversion : ICupsJobConversion
{
    private readonly IConversionHelper cupsConversionHelper;
    /// <summary>
    /// These option keys are always stripped during mono conversion, in addition to the grayscale
    /// keys of the queue. Matching is case insensitive and also hits a key inside a longer token.
    /// </summary>
    private static readonly List<string> colorModeContants = new()
        {
            "XRXColor",
            "INK",
            "SelectColor",
            "HPColorMode",
            "ProcessColorModel",
            "BRMonoColor",
            "CNGrayscale",
            "PrintoutMode",
            "BRPrintQuality",
            "ColorMode",
            "CNIJGrayScale",
            "ARCMode",
            "ColorModel",
            "OKControl",
            "XROutputColor",
            "BLW",
        };

    private static readonly List<string> duplexModeContants = new()
        {
            "duplex",
            "sides",
        };

    public CupsJobConversion(IConversionHelper cupsConversionHelper)
    {
        this.cupsConversionHelper = cupsConversionHelper;
    }

    public bool ConvertCupsJob(PrintJob job)
    {
        // With neither policy set, nothing is touched, ConvertedJobOptions is left as it was, and
        // the job counts as converted.
        if (!job.Policies.ConvertToMono && !job.Policies.ConvertToDuplex)
        {
            return true;
        }

        try
        {
            string newOpts = job.AdditionalOptions;

            if (job.Policies.ConvertToMono)
            {
                // The OR keeps any earlier request for a new CUPS job. A failed step returns false
                // but does not clear the flag. ConvertCupsJob still returns true in that case, and
                // the options already stripped before the failure stay in newOpts.
                job.RequestNewCupsJob = ConvertToMono(job, ref newOpts) || job.RequestNewCupsJob;
            }

            if (job.Policies.ConvertToDuplex)
            {
                job.RequestNewCupsJob = ConvertToDuplex(job, ref newOpts) || job.RequestNewCupsJob;
            }

            job.ConvertedJobOptions = newOpts;
            return true;
        }
        catch (Exception ex)
        {
            cupsConversionHelper.SetUpConversionMonoErrorMsg(job);
            cupsConversionHelper.SetUpConversionDuplexErrorMsg(job);
            JobContext.Logger.Error("Error during job conversion: {0}", ex);
        }

        return false;
    }

            /// <summary>
            /// The combined key list starts with the queue's grayscale keys, followed by the fixed
            /// ones. Any exception from stripping or inserting, including the one thrown when no
            /// grayscale command could be added, is caught here and reported as a mono conversion
            /// error.
            /// </summary>
            private bool ConvertToMono(PrintJob job, ref string newOpts)
            {
                try
                {
                    var colorModeOptions = new List<string>();
                    colorModeOptions.AddRange(job.PrinterInfo.CupsQueueSettings.GrayscaleOptions.Select(g => g.ConversionKeyCommand));
                    colorModeOptions.AddRange(colorModeContants);

                    RemoveAllColorCommands(colorModeOptions, ref newOpts);

                    InsertGrayscaleCommands(job, ref newOpts);
                    RunPdfMonoConversion(job);
                    return true;
                }
                catch (Exception ex)
                {
                    cupsConversionHelper.SetUpConversionMonoErrorMsg(job);
                    JobContext.Logger.Error("Error during mono conversion: {0}", ex);
                }
                return false;
            }

    /// <summary>
    /// Each key is escaped and followed by an optional "=" and the rest of the non-whitespace
    /// token, and the match is replaced with a space. For example, the key "ColorModel" turns
    /// "ColorModel=RGB PageSize=A4" into "  PageSize=A4". Blank keys are skipped because an empty
    /// pattern would match everywhere.
    /// </summary>
    private static void RemoveAllColorCommands(List<string> colorModeOptions, ref string newOpts)
    {
        foreach (string commandKey in colorModeOptions)
        {
            if (string.IsNullOrWhiteSpace(commandKey))
            {
                continue;
            }

            newOpts = Regex.Replace(newOpts, Regex.Escape(commandKey) + "=?[^\\s]*", " ", RegexOptions.IgnoreCase);
        }
    }

    /// <summary>
    /// A grayscale command is appended unless some DPI option of the queue has a key containing its
    /// key and options containing its value, with a DPI different from the job's quality. It is
    /// also skipped when the key is already present in the options. A null key is never inserted,
    /// because Contains("") is always true.
    /// </summary>
    private static void InsertGrayscaleCommands(PrintJob job, ref string newOpts)
    {
        var inserted = false;
        foreach (var bwOpt in job.PrinterInfo.CupsQueueSettings.GrayscaleOptions)
        {
            var queueSettings = job
                .PrinterInfo
                .CupsQueueSettings
                .DpiOptions
                .Exists(o =>
                    o.Key.Contains(bwOpt.ConversionKeyCommand, StringComparison.InvariantCultureIgnoreCase)
                    && o.Options.Contains(bwOpt.ConversionValueCommand, StringComparison.InvariantCultureIgnoreCase)
                    && o.Dpi != job.Quality);

            if (!queueSettings)
            {
                    if (!newOpts.Contains(bwOpt.ConversionKeyCommand ?? ""))
                    {
                        newOpts += $" {bwOpt.ConversionKeyCommand}={bwOpt.ConversionValueCommand} ";
                        inserted = true;
                    }
            }

        }

        // Reaching here with nothing appended means the queue offered no usable grayscale command,
        // and the thrown exception makes ConvertToMono return false.
        if (!inserted)
        {
            throw new JobProcessException("Conversion for this driver on this driver: " + job.PrinterInfo.Driver);
        }
    }

    /// <summary>
    /// The same stripping pattern as the mono step is used with the duplex keys. After stripping,
    /// every queue duplex option whose options mention "long" is appended, and
    /// "sides=two-sided-long-edge" is always added at the end.
    /// </summary>
    private bool ConvertToDuplex(PrintJob job, ref string newOpts)
    {
        try
        {
            var duplexModeOptions = new List<string>();
            duplexModeOptions.AddRange(job.PrinterInfo.CupsQueueSettings.DuplexOptions.Select(d => d.ConversionKeyCommand));
            duplexModeOptions.AddRange(duplexModeContants);

            foreach (var commandKey in duplexModeOptions)
            {
                if (string.IsNullOrWhiteSpace(commandKey))
                {
                    continue;
                }

                newOpts = Regex.Replace(newOpts, Regex.Escape(commandKey) + "=?[^\\s]*", " ", RegexOptions.IgnoreCase);
            }

            foreach (var option in job.PrinterInfo.CupsQueueSettings.DuplexOptions)
            {
                if (option.Options.Contains("long", StringComparison.InvariantCultureIgnoreCase))
                {
                    newOpts += " " + option.ConversionKeyCommand + "=" + option.ConversionValueCommand;
                }
            }

            newOpts += " sides=two-sided-long-edge";
            return true;
        }
        catch (Exception ex)
        {
            cupsConversionHelper.SetUpConversionDuplexErrorMsg(job);
            JobContext.Logger.Error("Error during duplex conversion: {0}", ex);
        }

        return false;
    }

                /// <summary>
                /// Errors here are only logged, and the null document case throws into its own
                /// catch. So ConvertToMono still returns true when the PDF itself could not be
                /// converted.
                /// </summary>
                private void RunPdfMonoConversion(PrintJob job)
                {
                    try
                    {
                        if (job.PdfDocument is null)
                        {
                            throw new JobProcessException("PdfDocument is null");
                        }

                        var converter = new Aspose.Pdf.RgbToDeviceGrayConversionStrategy();

                        foreach (var page in job.PdfDocument.Pages)
                        {
                            converter.Convert(page);
                        }
                    }
                    catch (Exception ex)
                    {
                        JobContext.Logger.Error("Error doing direct PDF mono conversion: {0}", ex.Message);
                    }
                }
}
