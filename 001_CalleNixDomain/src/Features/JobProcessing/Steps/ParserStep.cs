/*
 * Fills a job with domain, session memory and page data before policies are applied. Spool saving
 * happens first for every job. A redirected job then only has its language detected and skips all
 * other filling. For other jobs, ParsePrintJob runs the Windows parser or the CUPS parser.
 * ExecuteStep then fits the page counts and duplex setting to the printer, runs the ERP feature
 * and applies a forced domain last. Parser errors are logged and swallowed, so the job keeps the
 * values it had before parsing.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.CUPS;
using CalleNix.Domain.Features.Parsers;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ParserModels;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class ParserStep(IDomainUtils domainUtils, IRuntimeHelper runtimeHelper, IParser parser, ISessionMemoryManager sessionMemoryManager, ISessionMemoryCache sessionMemoryCache,
                        ICupsJobParser cupsJobParser, IErpNamehabilityFeature erpNamehabilityFeature, ISaveSpool saveSpool) : IParserStep
{
    /// <summary>
    /// Shared across calls so that the indented JSON options for the debug log are built only once.
    /// </summary>
    private static readonly JsonSerializerOptions jsonSettings = new() { WriteIndented = true };

    public void ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        if (job.Settings.SaveSpool)
        {
            saveSpool.SaveJob(job, ServiceDefaults.SaveSpoolFolder);
        }
        if (job.OsInteropInfo.IsRedirectedJob)
        {
            job.Language = GetLanguageTypeOfDownlevelDocument(job, cToken);
            return;
        }
        domainUtils.FillDomainInfo(job);
        LoadSessionMemoryInfo(job);
        ParsePrintJob(job, cToken);
        // A job with zero or fewer counted pages gets one mono page.
        if (job.TotalPages <= 0)
        {
            job.MonoPages = 1;
        }
        // Duplex is cleared for a single-page job or a printer without duplex. For example, a
        // one-page job marked duplex on a duplex printer ends with Duplex false.
        if (job.TotalPages == 1 || !job.PrinterInfo.IsDuplex)
        {
            job.Duplex = false;
        }
        // On a printer without color, every page counts as mono. For example, 5 total pages with 2
        // color become 5 mono and 0 color.
        if (!job.PrinterInfo.IsColor)
        {
            job.MonoPages = job.TotalPages;
            job.ColorPages = 0;
        }
        erpNamehabilityFeature.ExecuteFeature(job);
        // This runs after parsing and the ERP feature, so the forced domain replaces whatever they
        // set. The log notes that authentication can still change the domain afterward.
        if (!string.IsNullOrWhiteSpace(job.Settings.ForceDomain))
        {
            JobContext.Logger.Debug("ForceDomain is configured. The domain has been changed to {0}. The domain can still be changed by the authentication", job.Settings.ForceDomain);
            job.UserInfo.Domain = job.Settings.ForceDomain;
            job.UserInfo.DomainType = DomainType.Network;
        }
    }
    private void ParsePrintJob(PrintJob job, CancellationToken cToken)
    {
        // With the parser disabled, fixed defaults are used: one mono A4 page, quality 600, one
        // copy, one page per sheet, no duplex and a mono last page.
        if (job.Settings.DisableParser)
        {
            job.MonoPages = 1;
            job.ColorPages = 0;
            job.Duplex = false;
            job.Paper = PaperKind.A4;
            job.LastPageIsColor = false;
            job.Quality = 600;
            job.MultiUp = 1;
            job.Copies = 1;
        }
        else
        {
            try
            {
                if (runtimeHelper.IsOSPlatform(OSPlatform.Windows))
                {
                    ParseWindowsJob(job, cToken);
                }
                else
                {
                    cupsJobParser.Parse(job);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the job keeps the values it had before
                // parsing.
                JobContext.Logger.Error("Error parsing print job: {0}", ex);
            }
        }
    }
    private void ParseWindowsJob(PrintJob job, CancellationToken cToken)
    {
        ParserResult result = CallWindowsParser(job, cToken);
        job.MonoPages = result.PagesMono;
        job.ColorPages = result.PagesColor;
        job.Duplex = result.IsDuplex;
        job.LastPageIsColor = result.LastPageIsColor;
        job.Quality = result.Quality;
        job.Language = result.Language;
        // A copy count of 0 or less from the parser is raised to 1.
        job.Copies = Math.Max(1, result.Copies);
        job.MultiUp = result.Multiup;
        job.Paper = result.PaperKind;
    }
    private void LoadSessionMemoryInfo(PrintJob job)
    {
        // When session memory is disabled for this job, the job's cache is left untouched.
        job.SessionMemory.EnabledForThisJob = sessionMemoryManager.IsEnabledFor(job);
        if (!job.SessionMemory.EnabledForThisJob)
        {
            return;
        }
        job.SessionMemory.Cache = sessionMemoryCache.GetCache(job);
        if (!job.SessionMemory.Cache.IsValid)
        {
            JobContext.Logger.Debug("Session memory has expired");
            // An expired cache is replaced by an empty value marked UpdatePending. PostProcessStep
            // checks that flag when it decides whether to save the cache.
            job.SessionMemory.Cache = new SessionMemoryCachedValue { UpdatePending = true };
        }
    }
    private ParserResult CallWindowsParser(PrintJob job, CancellationToken cToken)
    {
        ParserCommand parserCommand = new()
        {
            DisableDuplexAdjust = job.Settings.DisableDuplexAdjust,
            DocumentName = job.JobTitle,
            DriverName = job.PrinterInfo.Driver,
            MaxTimeAnalyzeFile = job.Settings.MaxTimeAnalyzeFile,
            GrayscaleAsColor = job.Settings.GrayscaleAsColor,
            ForceColor = job.PrinterInfo.ForceColor,
            EnablePostScriptMultiThreading = true,
            EnablePostScriptInterpreter = true,
            EnableLargePaper = job.Settings.EnableLargePaper,
            EliminateLastBlankPage = job.Settings.EliminateLastBlankPage,
            PclVeryDocScriptParser = false,
            PrinterGrayscaleAsColor = null,
            PrinterName = job.PrinterInfo.PrinterName,
            SeparatorFile = job.PrinterInfo.SeparatorFile,
            SplFilePath = job.GetSPLFileName(),
            UserName = job.UserInfo.Name,
            VeryDocScriptParser = false
        };
        ParserResult result = parser.Execute(ModuleCaller.Agent, parserCommand, cToken);
        // The result is serialized only when Debug logging is enabled, so the cost of serializing
        // is avoided otherwise.
        if (JobContext.Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            string resultJSON = JsonSerializer.Serialize(result, jsonSettings);
            JobContext.Logger.Debug("Parser result: {0}", resultJSON);
        }
        return result;
    }
    /// <summary>
    /// Runs the full Windows parser but keeps only the language. If the parser throws, the job's
    /// current language is returned unchanged.
    /// </summary>
    private LanguageType GetLanguageTypeOfDownlevelDocument(PrintJob job, CancellationToken cToken)
    {
        try
        {
            return CallWindowsParser(job, cToken).Language;
        }
        catch (Exception ex)
        {
            JobContext.Logger.Error("Could not determine the language of this job. Conversion and secure tag may not work correctly: {0}", ex.Message);
        }
        return job.Language;
    }
}
