/*
 * Rewrites a print job's option string according to its mono and duplex policies. ConvertCupsJob
 * starts from the job's additional options and passes the same string by reference through the
 * mono step, then the duplex step. It stores the result in ConvertedJobOptions. Each step first
 * strips options whose names are in the queue's list or a fixed list, then appends replacement
 * options; the mono step also turns the PDF pages gray. A step that succeeds flags the job for a
 * new print job, and a failure is logged and recorded through the conversion helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Pdf;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

public class CupsJobConversion : ICupsJobConversion
{
    /// <summary>
    /// Fixed option names removed during mono conversion, in addition to the queue's own grayscale
    /// keys; matching ignores case.
    /// </summary>
    private static readonly List<string> colorModeContants = new()
    { "XRXColor",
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
      "BLW" };

    private static readonly List<string> duplexModeContants = new() { "duplex", "sides" };

    private readonly IConversionHelper cupsConversionHelper;

    public CupsJobConversion(IConversionHelper cupsConversionHelper)
    {
        this.cupsConversionHelper = cupsConversionHelper;
    }

    public bool ConvertCupsJob(PrintJob job)
    {
        // With neither policy set, the job is left untouched and counts as converted.
        if (!job.Policies.ConvertToMono && !job.Policies.ConvertToDuplex)
        {
            return true;
        }

        try
        {
            string newOpts = job.AdditionalOptions;

            if (job.Policies.ConvertToMono)
            {
                // The conversion sits before the ||, so it always runs. RequestNewCupsJob can be
                // raised by either step but never cleared.
                job.RequestNewCupsJob = ConvertToMono(job, ref newOpts) || job.RequestNewCupsJob;
            }

            if (job.Policies.ConvertToDuplex)
            {
                job.RequestNewCupsJob = ConvertToDuplex(job, ref newOpts) || job.RequestNewCupsJob;
            }

            // Each step catches its own failures and sets its own error message, so this line is
            // reached even when a step failed.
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

    private bool ConvertToMono(PrintJob job, ref string newOpts)
    {
        try
        {
            List<string> colorModeOptions = job.PrinterInfo.CupsQueueSettings.GrayscaleOptions.Select(g => g.ConversionKeyCommand).ToList();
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

    private static void RemoveAllColorCommands(List<string> colorModeOptions, ref string newOpts)
    {
        foreach (string option in colorModeOptions)
        {
            if (!string.IsNullOrWhiteSpace(option))
            {
                // Removes the name together with an optional '=' and the following non-space
                // characters, anywhere in the string and ignoring case. With the option
                // ColorModel, "ColorModel=RGB media=A4" becomes "  media=A4".
                newOpts = Regex.Replace(newOpts, Regex.Escape(option) + @"=?[^\s]*", " ", RegexOptions.IgnoreCase);
            }
        }
    }

    private static void InsertGrayscaleCommands(PrintJob job, ref string newOpts)
    {
        bool optInserted = false;
        // A grayscale option is skipped when the queue has a DPI option whose key contains its
        // key, whose options contain its value and whose DPI differs from the job quality.
        // Otherwise it is appended, unless its key already occurs in the string (a case-sensitive
        // check).
        foreach (CupsQueueSettings bwOpt in job.PrinterInfo.CupsQueueSettings.GrayscaleOptions)
        {
            if (!job.PrinterInfo.CupsQueueSettings.DpiOptions.Exists(o =>
                o.Key.Contains(bwOpt.ConversionKeyCommand, StringComparison.InvariantCultureIgnoreCase) &&
                o.Options.Contains(bwOpt.ConversionValueCommand, StringComparison.InvariantCultureIgnoreCase) &&
                o.Dpi != job.Quality))
            {
                if (!newOpts.Contains(bwOpt.ConversionKeyCommand ?? ""))
                {
                    newOpts += " " + bwOpt.ConversionKeyCommand + "=" + bwOpt.ConversionValueCommand + " ";
                    optInserted = true;
                }
            }
        }

        // When nothing was appended, this throws. ConvertToMono catches it, records the mono error
        // and returns false, and the PDF is not converted.
        if (!optInserted)
        {
            throw new JobProcessException("Conversion for this driver on this driver: " + job.PrinterInfo.Driver);
        }
    }

    private bool ConvertToDuplex(PrintJob job, ref string newOpts)
    {
        try
        {
            List<string> duplexModeOptions = job.PrinterInfo.CupsQueueSettings.DuplexOptions.Select(d => d.ConversionKeyCommand).ToList();
            duplexModeOptions.AddRange(duplexModeContants);
            // Uses the same removal as the mono step, for the queue's duplex keys plus "duplex"
            // and "sides", so any earlier sides value is gone before the one appended below.
            foreach (string option in duplexModeOptions)
            {
                if (!string.IsNullOrWhiteSpace(option))
                {
                    newOpts = Regex.Replace(newOpts, Regex.Escape(option) + @"=?[^\s]*", " ", RegexOptions.IgnoreCase);
                }
            }

            foreach (var dupOption in job.PrinterInfo.CupsQueueSettings.DuplexOptions)
            {
                // Only queue duplex options whose option list mentions "long" (in any case) are
                // appended as key=value.
                if (dupOption.Options.Contains("long", StringComparison.InvariantCultureIgnoreCase))
                {
                    newOpts += " " + dupOption.ConversionKeyCommand + "=" + dupOption.ConversionValueCommand;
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

    private void RunPdfMonoConversion(PrintJob job)
    {
        try
        {
            // This exception is caught within the same method, so a missing PDF is only logged and
            // the mono step still reports success.
            if (job.PdfDocument == null)
            {
                throw new JobProcessException("PdfDocument is null");
            }

            var grayScaleStratagy = new Aspose.Pdf.RgbToDeviceGrayConversionStrategy();
            foreach (Page page in job.PdfDocument.Pages)
            {
                grayScaleStratagy.Convert(page);
            }
        }
        catch (Exception ex)
        {
            JobContext.Logger.Error("Error doing direct PDF mono conversion: {0}", ex.Message);
        }
    }
}
