/*
 * Fills a print job's page counts, color split, duplex, paper, quality, copies and language before
 * later steps run. ExecuteStep optionally saves the spool file, then either reads only the
 * document language for redirected jobs or loads session memory, parses, fills domain info and
 * adjusts the results to what the printer supports. On Windows parsing goes through the native
 * parser, or the EMF parser when the spool file is recognised as EMF, and elsewhere through the
 * CUPS parser. Parse errors are logged and swallowed, and a ForceDomain setting is applied last so
 * it overrides the parser's domain.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.CUPS;
using CalleNix.Domain.Features.Parsers;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ParserModels;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    /// <summary>
    /// Responsible for parsing and analyzing the print job,
    /// reading page counts, duplex status, colors, and paper type.
    /// </summary>
    public class ParserStep : IParserStep
    {
        private readonly IDomainUtils domainUtils;
        private readonly IRuntimeHelper runtimeHelper;
        private readonly IParser parser;
        private readonly ISessionMemoryManager sessionMemoryManager;
        private readonly ISessionMemoryCache sessionMemoryCache;
        private readonly ICupsJobParser cupsJobParser;
        private readonly IErpNamehabilityFeature erpNamehabilityFeature;
        private readonly ISaveSpool saveSpool;
        private readonly IEMFParser emfParser;

        /// <summary>
        /// Indented output used only when dumping the parser result to the debug log.
        /// </summary>
        private static readonly JsonSerializerOptions jsonSettings = new JsonSerializerOptions
        {
            WriteIndented = true
        };

        /// <summary>Initializes with print job parsing and session dependencies.</summary>
        public ParserStep(
            IDomainUtils domainUtils,
            IRuntimeHelper runtimeHelper,
            IParser parser,
            ISessionMemoryManager sessionMemoryManager,
            ISessionMemoryCache sessionMemoryCache,
            ICupsJobParser cupsJobParser,
            IErpNamehabilityFeature erpNamehabilityFeature,
            ISaveSpool saveSpool,
            IEMFParser emfParser)
        {
            this.domainUtils = domainUtils;
            this.runtimeHelper = runtimeHelper;
            this.parser = parser;
            this.sessionMemoryManager = sessionMemoryManager;
            this.sessionMemoryCache = sessionMemoryCache;
            this.cupsJobParser = cupsJobParser;
            this.erpNamehabilityFeature = erpNamehabilityFeature;
            this.saveSpool = saveSpool;
            this.emfParser = emfParser;
        }

        /// <summary>
        /// Executes the parsing process for the specified print job.
        /// </summary>
        /// <param name="job">The print job to parse.</param>
        /// <param name="cToken">Cancellation token to stop the parsing if needed.</param>
        public void ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            // Saving happens before the redirect check, so a spool copy is kept for redirected
            // jobs as well.
            if (job.Settings.SaveSpool)
            {
                saveSpool.SaveJob(job, Defaults.ServiceDefaults.SaveSpoolFolder);
            }

            // It needs to be parsed by the print processor
            if (job.OsInteropInfo.IsRedirectedJob)
            {
                // Redirected jobs skip session memory, page counting, the printer capability
                // adjustments, the ERP feature and ForceDomain; only Language is updated.
                job.Language = GetLanguageTypeOfDownlevelDocument(job, cToken);
                return;
            }

            // FillDomainInfo runs after parsing, which on Windows may already have written
            // UserInfo.Domain.
            LoadSessionMemoryInfo(job);
            ParsePrintJob(job, cToken);
            domainUtils.FillDomainInfo(job);

            // A job reported with zero or negative pages is given one mono page; ColorPages is
            // left unchanged.
            if (job.TotalPages <= 0)
            {
                job.MonoPages = 1;
            }

            // A single page or a printer without duplex support cannot produce duplex output, so
            // the parser's duplex flag is cleared.
            if (job.TotalPages == 1 || !job.PrinterInfo.IsDuplex)
            {
                job.Duplex = false;
            }

            // On a mono printer every page counts as mono, e.g. a job with TotalPages 5 and 2
            // color pages ends with MonoPages 5 and ColorPages 0.
            if (!job.PrinterInfo.IsColor)
            {
                job.MonoPages = job.TotalPages;
                job.ColorPages = 0;
            }

            erpNamehabilityFeature.ExecuteFeature(job);

            // Applied after parsing and the ERP feature, so the forced domain replaces whatever
            // domain they set and the type becomes Network.
            if (!string.IsNullOrWhiteSpace(job.Settings.ForceDomain))
            {
                JobContext.Logger.Debug("ForceDomain is configured. The domain has been changed to {0}. The domain can still be changed by the authentication", job.Settings.ForceDomain);
                job.UserInfo.Domain = job.Settings.ForceDomain;
                job.UserInfo.DomainType = DomainType.Network;
            }
        }

        /// <summary>Parses job file using the appropriate platform parser.</summary>
        private void ParsePrintJob(PrintJob job, CancellationToken cToken)
        {
            // Skips all analysis and writes fixed values: one mono simplex A4 page at quality 600,
            // one copy and no multi-up; Language is left as it was.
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
                return;
            }

            try
            {
                // On Windows the parser result is copied onto the job; on other platforms the CUPS
                // parser writes into the job directly.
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
                // The exception is not rethrown, so ExecuteStep continues with whatever the job
                // holds and the page checks there still apply.
                JobContext.Logger.Error("Error parsing print job: {0}", ex);
            }
        }

        /// <summary>Runs the Windows parser and applies results to the job.</summary>
        private void ParseWindowsJob(PrintJob job, CancellationToken cToken)
        {
            ParserResult parserResult = CallWindowsParser(job, cToken);
            job.MonoPages = parserResult.PagesMono;
            job.ColorPages = parserResult.PagesColor;
            job.Duplex = parserResult.IsDuplex;
            job.LastPageIsColor = parserResult.LastPageIsColor;
            job.Quality = parserResult.Quality;
            job.Language = parserResult.Language;
            // Copies is floored at 1, so a parser value of 0 or -2 becomes 1; MultiUp and Paper
            // are copied as returned.
            job.Copies = Math.Max(1, parserResult.Copies);
            job.MultiUp = parserResult.Multiup;
            job.Paper = parserResult.PaperKind;

            // The parser's domain replaces the user's only when there is no popup user or it is a
            // legacy one.
            if (job.PopupUser == null || job.PopupUser.Legacy)
            {
                job.UserInfo.DomainType = DomainType.Network;
                job.UserInfo.Domain = parserResult.Domain;
            }
        }

        /// <summary>Loads session memory cache for the job if enabled and valid.</summary>
        private void LoadSessionMemoryInfo(PrintJob job)
        {
            // The flag stays on the job; the post-process step saves the cache only when this is
            // true and an update is pending.
            job.SessionMemory.EnabledForThisJob = sessionMemoryManager.IsEnabledFor(job);
            if (!job.SessionMemory.EnabledForThisJob)
            {
                return;
            }

            job.SessionMemory.Cache = sessionMemoryCache.GetCache(job);
            // An expired cache is swapped for an empty value marked UpdatePending, so it gets
            // rewritten at post-processing.
            if (!job.SessionMemory.Cache.IsValid)
            {
                JobContext.Logger.Debug("Session memory has expired");
                job.SessionMemory.Cache = new SessionMemoryCachedValue
                {
                    UpdatePending = true
                };
            }
        }

        /// <summary>Serializes job info and invokes the Windows native parser.</summary>
        private ParserResult CallWindowsParser(PrintJob job, CancellationToken cToken)
        {
            // Built from job settings and printer info; PostScript multithreading and interpreter
            // are always on, both VeryDoc parsers off and PrinterGrayscaleAsColor unset.
            var parserCommand = new ParserCommand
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
                VeryDocScriptParser = false,
            };

            ParserResult? parserResult = null;
            // EMF detection looks at the spool file itself; the EMF parser is not given the
            // cancellation token.
            if (emfParser.IsValid(job.GetSPLFileName()))
            {
                JobContext.Logger.Debug("Job identified as EMF. Using EMF parser.");
                parserResult = emfParser.Execute(parserCommand);
            }
            else
            {
                parserResult = parser.Execute(ModuleCaller.Agent, parserCommand, cToken);
            }

            // Serialization is done only when debug logging is enabled.
            if (JobContext.Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                string json = JsonSerializer.Serialize(parserResult, jsonSettings);
                JobContext.Logger.Debug("Parser result: {0}", json);
            }

            return parserResult;
        }

        /// <summary>
        /// Runs the full Windows parser but keeps only its Language; on failure it logs the message
        /// and returns the job's current language, so redirected jobs never fail here.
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
                return job.Language;
            }
        }
    }
}
