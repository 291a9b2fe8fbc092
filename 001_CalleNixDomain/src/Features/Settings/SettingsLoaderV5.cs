/*
 * Builds a job's effective settings from agent and tool settings, read from options monitors at
 * call time, and from control settings fetched through the control settings manager.
 * LoadAdvancedSettings first fills the authentication, chargeback, session memory and secure print
 * sections through helpers. It then copies the remaining values, letting a printer's nullable
 * value override the agent default. The same job instance is changed and returned.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.SecurePrint;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Models.Settings.Host;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Features.ChargeBack;

namespace CalleNix.Domain.Features.Settings
{
    public class SettingsLoaderV5 : ISettingsLoader
    {
        private readonly IControlSettingsManager controlSettingsManager;
        private readonly IChargebackAccountsManager chargebackAccountsManager;
        /// <summary>
        /// CurrentValue is read on each call, so changes to the bound configuration apply from the
        /// next job on without a restart.
        /// </summary>
        private readonly IOptionsMonitor<AgentSettings> agentSettings;
        private readonly IOptionsMonitor<ToolSettings> toolSettings;

        public SettingsLoaderV5(
            IControlSettingsManager controlSettingsManager,
            IChargebackAccountsManager chargebackAccountsManager,
            IOptionsMonitor<AgentSettings> agentSettings,
            IOptionsMonitor<ToolSettings> toolSettings)
        {
            this.controlSettingsManager = controlSettingsManager;
            this.chargebackAccountsManager = chargebackAccountsManager;
            this.agentSettings = agentSettings;
            this.toolSettings = toolSettings;
        }

        public async Task<PrintJob> LoadAdvancedSettings(PrintJob job, CancellationToken cToken)
        {
            JobContext.Logger.Information("Loading advanced settings for job {0}", job.JobId);

            var settings = agentSettings.CurrentValue;
            // Control settings are fetched once here and shared by every helper below, so all
            // sections of the job come from the same result.
            var controlSettings = await controlSettingsManager.GetControlSettings(cToken, false);

            LoadAuthInfo(job, settings, controlSettings);
            // This is the only helper that awaits, because it may fetch the account list.
            await LoadChargebackInfo(job, controlSettings, cToken);
            LoadSessionMemory(job, controlSettings);
            LoadSecurePrintInfo(job, settings, toolSettings.CurrentValue);

            job.StampLogon = controlSettings.StampLogon;
            job.Settings.AllowRemotePorts = controlSettings.JobAccounting.AcRemotePort;
            job.Settings.AllowLpdPorts = controlSettings.JobAccounting.AcLPDPort;
            job.Settings.SaveSpool = settings.SaveSpool;
            job.Settings.AllowJobTitleChange = settings.AllowJobTitleChange;
            // Negative seconds are clamped to zero, so a PopUpExpiration of -5 becomes
            // TimeSpan.Zero; BlockDuplicateJobs is treated the same way.
            job.Settings.PopUpExpiration = TimeSpan.FromSeconds(Math.Max(0, settings.PopUpExpiration));
            job.Settings.BlockDuplicateJobs = TimeSpan.FromSeconds(Math.Max(0, settings.BlockDuplicateJobs));
            // The eco toner timeout is at least one minute, so a configured 0 or -3 becomes 1
            // minute.
            job.Settings.EcotonerTimeout = TimeSpan.FromMinutes(Math.Max(1, settings.EcotonerTimeout));
            // The printer's value wins when it is set, and null falls back to the agent default;
            // the other printer-level overrides below follow this pattern.
            job.Settings.GrayscaleAsColor = job.PrinterInfo.EnableGrayscaleAsColor ?? settings.EnableGrayscaleAsColor;
            // Unlike those overrides, eco toner is disabled if either the agent or the printer
            // disables it.
            job.Settings.DisableEcoToner = settings.DisableEcoToner || job.PrinterInfo.DisableEcoToner;
            job.Settings.ForceDomain = controlSettings.JobAccounting.ForceDomain ?? string.Empty;
            job.Settings.BlockCopies = settings.BlockCopies;
            job.Settings.EnableLargePaper = settings.EnableLargePaper;
            job.Settings.EliminateLastBlankPage = settings.EliminateLastBlankPage;
            job.Settings.ReleaserOffline = settings.ReleaserOffline;
            job.Settings.ShowCostReleaserPrint = settings.ShowCostReleaserPrint;
            job.Settings.DisableDuplexAdjust = job.PrinterInfo.DisableDuplexAdjust ?? settings.DisableDuplexAdjust;
            job.Settings.ForcedOldPCLXLConversion = job.PrinterInfo.ForcedOldPCLXLConversion ?? settings.ForcedOldPCLXLConversion;
            job.Settings.RemoveWhitespaceEnabled = job.PrinterInfo.RemoveWhitespaceEnabled ?? settings.RemoveWhitespaceEnabled;
            job.Settings.EnableForceBlackonlyPjl = job.PrinterInfo.EnableForceBlackonlyPjl ?? settings.EnableForceBlackonlyPjl;
            job.Settings.ForcedPostscriptRasterConversion = job.PrinterInfo.ForcedPostscriptRasterConversion ?? settings.ForcedPostscriptRasterConversion;
            job.Settings.InsertOnBlankPage = job.PrinterInfo.InsertOnBlankPage ?? settings.InsertOnBlankPage;
            job.Settings.XLSInsertionMode = job.PrinterInfo.XLSInsertionMode ?? settings.XLSInsertionMode;
            job.Settings.TagBorderOffset = job.PrinterInfo.TagBorderOffset ?? settings.TagBorderOffset;
            job.Settings.ForceMonoConversion = job.PrinterInfo.ForceMonoConversion ?? settings.ForceMonoConversion;
            job.Settings.ForceDuplexConversion = job.PrinterInfo.ForceDuplexConversion ?? settings.ForceDuplexConversion;
            job.Settings.ForceSecurity = job.PrinterInfo.ForceSecurity ?? settings.ForceSecurity;
            job.Settings.DisableParser = job.PrinterInfo.DisableParser ?? settings.DisableParser;
            job.Settings.MaxTimeAnalyzeFile = settings.MaxTimeAnalyzeFile;
            job.Settings.MinimumJobSize = controlSettings.JobAccounting.MinimumJobSize;
            job.Settings.MaxJobWarning = controlSettings.JobAccounting.MaxJobsWarning;
            job.Settings.MaxPages = controlSettings.JobAccounting.Warning;
            // The user delimiter is split on ';': null gives one empty token, and "a;b;" gives
            // "a", "b" and a trailing empty token.
            job.Settings.ErpUserTokens = [.. (controlSettings.JobAccounting.UserDelimiter ?? string.Empty).Split(";")];
            job.Settings.ErpTagUser = controlSettings.JobAccounting.ERPTagUser ?? string.Empty;
            job.Settings.ErpNameabilityDomain = controlSettings.JobAccounting.ERPDomain ?? string.Empty;
            job.Settings.ErpNamehabilityEnabled = controlSettings.JobAccounting.ERPNameHability;
            job.Settings.EnablePasswordRemember = settings.EnablePasswordRemember;
            job.Settings.ContingencyPrinterCache = settings.ContingencyPrinterCache;
            job.Policies.AuditJob = settings.EnableAuditing;
            job.Settings.AuditCorporateJobs = settings.AuditCorporateJobs;
            job.Settings.AuditPrivateJobs = settings.AuditPrivateJobs;
            job.Settings.EnableContingency = settings.EnableContingency;
            job.Settings.ContingencyTimeout = TimeSpan.FromSeconds(settings.ContingencyTimeout);
            job.Settings.EnableContingencyForSharedPrinters = settings.EnableContingencyForSharedPrinters;
            job.Quotas.QuotaType = controlSettings.QuotaType;
            // Offline mode is allowed only when OffLineBehavior equals "print", ignoring case;
            // null, blank or any other value disables it.
            job.Policies.AllowOfflineMode = !string.IsNullOrWhiteSpace(controlSettings.OffLineBehavior)
                                            && controlSettings.OffLineBehavior.Equals("print", StringComparison.InvariantCultureIgnoreCase);

            return job;
        }

        /// <summary>
        /// Copies the agent's PIN and local authentication flags, then takes forced authentication
        /// from control settings. Without ForceAuthentication, authentication is turned off and any
        /// domain exceptions are cleared. User exceptions are loaded last.
        /// </summary>
        private void LoadAuthInfo(PrintJob job, AgentSettings settings, ControlSettings cs)
        {
            job.Settings.PinAuthentication = settings.UsePinAuthentication;
            job.Settings.ForceLocalAuthentication = settings.ForceLocalAuthentication;

            if (cs.ForceAuthentication != null)
            {
                var exceptionStr = cs.ForceAuthentication.DisabledDomains ?? "";
                // "corp;lab" yields the two entries "corp" and "lab"; a null DisabledDomains
                // becomes "", which splits into one empty entry.
                job.Settings.AuthenticationDomainException = [.. exceptionStr.Split(";")];
                job.Settings.EnableAuthentication = cs.ForceAuthentication.Enable;
                JobContext.Logger.Debug("Domain exception list for authentication: \"{0}\"", exceptionStr);
            }
            else
            {
                job.Settings.EnableAuthentication = false;
                job.Settings.AuthenticationDomainException.Clear();
            }

            LoadAuthUserException(job, settings);
        }

        /// <summary>
        /// Parses ';'-separated "name@domain" pairs into users. An empty setting returns before
        /// Clear, so the job's existing list stays unchanged.
        /// </summary>
        private static void LoadAuthUserException(PrintJob job, AgentSettings settings)
        {
            if (settings.AuthenticationExceptionList.Length == 0)
                return;

            job.Settings.AuthenticationUserException.Clear();

            var exceptions = settings.AuthenticationExceptionList.Split(";");
            foreach (var ex in exceptions)
            {
                try
                {
                    // An entry without '@' throws on index 1, and the catch skips only that entry
                    // and logs it: "alice@corp;bob" adds alice/corp and logs one error. Parts
                    // after a second '@' are ignored.
                    var userInformation = ex.Split("@");
                    job.Settings.AuthenticationUserException.Add(new User { Name = userInformation[0], Domain = userInformation[1] });
                }
                catch (Exception)
                {
                    JobContext.Logger.Error("Setting AuthenticationExceptionList has a wrong format");
                }
            }
        }

        /// <summary>
        /// Local secure print needs both the tool-level switch and the printer's own flag, while
        /// retain-or-print comes only from tool settings.
        /// </summary>
        private static void LoadSecurePrintInfo(PrintJob job, AgentSettings settings, ToolSettings toolSettings)
        {
            job.SecurePrint.LocalSecurePrintEnabled = toolSettings.EnableSecurePrint && job.PrinterInfo.EnableSecurePrint;
            job.SecurePrint.OptionalSecurePrint = toolSettings.EnableRetainOrPrint;

            LoadLocalSecurePrintException(job, settings);
        }

        /// <summary>
        /// Parses the local secure print exception list the same way as the authentication user
        /// list: a malformed entry is logged and skipped, and an empty setting leaves the existing
        /// list as it is.
        /// </summary>
        private static void LoadLocalSecurePrintException(PrintJob job, AgentSettings settings)
        {
            if (settings.LocalSecurePrintExceptionList.Length == 0)
                return;

            job.SecurePrint.LocalSecurePrintUserException.Clear();

            var exceptions = settings.LocalSecurePrintExceptionList.Split(";");
            foreach (var ex in exceptions)
            {
                try
                {
                    var userInformation = ex.Split("@");
                    job.SecurePrint.LocalSecurePrintUserException.Add(new User { Name = userInformation[0], Domain = userInformation[1] });
                }
                catch (Exception)
                {
                    JobContext.Logger.Error("Setting LocalSecurePrintExceptionList has a wrong format");
                }
            }
        }

        /// <summary>
        /// Accounts are fetched only when selectable accounts are enabled; otherwise the job's
        /// Accounts value is left as it was.
        /// </summary>
        private async Task LoadChargebackInfo(PrintJob job, ControlSettings cs, CancellationToken cToken)
        {
            job.Chargeback.ChargebackPopUpEnabled = cs.SelectableAccountsEnabled;

            if (!job.Chargeback.ChargebackPopUpEnabled)
            {
                JobContext.Logger.Debug("Account selection is disabled");
                return;
            }

            JobContext.Logger.Debug("Account selection is enabled");
            var accounts = await chargebackAccountsManager.GetAccounts(cToken, false);
            job.Chargeback.Accounts = accounts.Data;
        }

        /// <summary>
        /// When session memory is absent or disabled in control settings, the job's session memory
        /// section is not touched, so Enabled keeps its previous value.
        /// </summary>
        private static void LoadSessionMemory(PrintJob job, ControlSettings cs)
        {
            if (cs.SessionMemory == null || !cs.SessionMemory.Enable)
            {
                JobContext.Logger.Debug("Session memory is disabled in the Portal360");
                return;
            }

            job.SessionMemory.Enabled = true;
            // TimerApp is given in seconds; SessionMemoryCache adds it to the current time to set
            // ValidUntil.
            job.SessionMemory.TimerApp = TimeSpan.FromSeconds(cs.SessionMemory.TimerApp);
            // Only the exact lowercase "exclude" selects Exclude; any other value, including
            // "Exclude" or null, means Include.
            job.SessionMemory.Behavior = cs.SessionMemory.FilterAppRule == "exclude" ? MemorySessionTypes.Exclude : MemorySessionTypes.Include;
            // An empty or null list keeps the existing Expressions; "word;excel" gives two
            // expressions, which SessionMemoryManager matches against job titles.
            if (!string.IsNullOrEmpty(cs.SessionMemory.FilterAppList))
            {
                job.SessionMemory.Expressions = [.. cs.SessionMemory.FilterAppList.Split(";")];
            }

            JobContext.Logger.Debug("Session memory rules: {0}. List: {1}", job.SessionMemory.Behavior, cs.SessionMemory.FilterAppList);
        }
    }
}
