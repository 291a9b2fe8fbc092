/*
 * Copies agent-wide settings onto a print job's settings and policies, letting a non-null
 * per-printer value override the agent value for each nullable printer field. Unless the job is
 * mapped to a virtual queue, it then fetches control settings from the server. It layers
 * authentication, chargeback, session memory, secure print and accounting rules from that single
 * snapshot onto the job. The job is changed in place and also returned. Options are read through
 * CurrentValue at call time, so each call sees the latest bound settings.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.ChargeBack;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Features.Settings
{
    public class SettingsLoaderV5 : ISettingsLoader
    {
        private readonly IControlSettingsManager controlSettingsManager;
        private readonly IChargebackAccountsManager chargebackAccountsManager;
        private readonly IOptionsMonitor<AgentSettings> agentSettings;
        private readonly IOptionsMonitor<ToolSettings> toolSettings;

        public SettingsLoaderV5(IControlSettingsManager controlSettingsManager, IChargebackAccountsManager chargebackAccountsManager
            , IOptionsMonitor<AgentSettings> agentSettings, IOptionsMonitor<ToolSettings> toolSettings)
        {
            this.controlSettingsManager = controlSettingsManager;
            this.chargebackAccountsManager = chargebackAccountsManager;
            this.agentSettings = agentSettings;
            this.toolSettings = toolSettings;

        }
        public async Task<PrintJob> LoadAdvancedSettings(PrintJob job, CancellationToken cToken)
        {
            JobContext.Logger.Information("Loading advanced settings for job {0}", job.JobId);

            // One snapshot is read, so every field below comes from the same version of the agent
            // settings.
            var settings = agentSettings.CurrentValue;
            job.Settings.SaveSpool = settings.SaveSpool;
            job.Settings.AllowJobTitleChange = settings.AllowJobTitleChange;
            // Negative seconds are clamped to zero here and on the next line.
            job.Settings.PopUpExpiration = TimeSpan.FromSeconds(Math.Max(0, settings.PopUpExpiration));
            job.Settings.BlockDuplicateJobs = TimeSpan.FromSeconds(Math.Max(0, settings.BlockDuplicateJobs));
            // The minimum is one minute: 0 or a negative value gives 1 minute, and 5 gives 5
            // minutes.
            job.Settings.EcotonerTimeout = TimeSpan.FromMinutes(Math.Max(1, settings.EcotonerTimeout));
            // A non-null printer value overrides the agent value in either direction. For example,
            // printer false with agent true gives false, and printer null gives the agent's value.
            // The same rule holds for each ?? line below.
            job.Settings.GrayscaleAsColor = job.PrinterInfo.EnableGrayscaleAsColor ?? settings.EnableGrayscaleAsColor;
            // Either source can disable eco toner, and neither can re-enable it.
            job.Settings.DisableEcoToner = settings.DisableEcoToner || job.PrinterInfo.DisableEcoToner;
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
            job.Settings.EnablePasswordRemember = settings.EnablePasswordRemember;
            job.Settings.ContingencyPrinterCache = settings.ContingencyPrinterCache;
            job.Settings.CloudReleasePrintersCache = settings.CloudReleasePrintersCache;
            job.Policies.AuditJob = settings.EnableAuditing;
            job.Settings.AuditCorporateJobs = settings.AuditCorporateJobs;
            job.Settings.AuditPrivateJobs = settings.AuditPrivateJobs;
            job.Settings.EnablePrinterOfflineFallback = settings.EnablePrinterOfflineFallback;
            // Taken as is, with no lower bound.
            job.Settings.ContingencyTimeout = TimeSpan.FromSeconds(settings.ContingencyTimeout);
            job.Settings.EnableContingencyForSharedPrinters = settings.EnableContingencyForSharedPrinters;

            // Jobs on a mapped virtual queue stop here. Control-settings fields such as
            // authentication, chargeback, session memory, secure print and AllowOfflineMode keep
            // whatever the job already held.
            if (job.MappedVirtualQueue != null)
            {
                return job;
            }

            ControlSettings cs = await controlSettingsManager.GetControlSettings(cToken, false);
            // Chargeback is awaited before the remaining loaders, and all of them read the same
            // ControlSettings fetched above.
            LoadAuthInfo(job, settings, cs);
            await LoadChargebackInfo(job, cs, cToken);
            LoadSessionMemory(job, cs);
            LoadSecurePrintInfo(job, settings, toolSettings.CurrentValue);

            job.Settings.ForceDomain = cs.JobAccounting.ForceDomain ?? string.Empty;
            job.StampLogon = cs.StampLogon;
            job.Settings.AllowRemotePorts = cs.JobAccounting.AcRemotePort;
            job.Settings.AllowLpdPorts = cs.JobAccounting.AcLPDPort;
            job.Quotas.QuotaType = cs.QuotaType;
            // Split always yields at least one entry: a null or empty delimiter gives one empty
            // token, and "a;b" gives two.
            job.Settings.ErpUserTokens = (cs.JobAccounting.UserDelimiter ?? string.Empty).Split(";").ToList();
            // Offline mode is allowed only when OffLineBehavior is "print" in any letter case.
            // Null, blank or any other value disables it, and OfflineModeHandler acts on this
            // flag.
            job.Policies.AllowOfflineMode = !string.IsNullOrWhiteSpace(cs.OffLineBehavior) && cs.OffLineBehavior.Equals("print", StringComparison.InvariantCultureIgnoreCase);
            job.Settings.MinimumJobSize = cs.JobAccounting.MinimumJobSize;
            job.Settings.MaxJobWarning = cs.JobAccounting.MaxJobsWarning;
            job.Settings.MaxPages = cs.JobAccounting.Warning;
            job.Settings.ErpTagUser = cs.JobAccounting.ERPTagUser ?? string.Empty;
            job.Settings.ErpNameabilityDomain = cs.JobAccounting.ERPDomain ?? string.Empty;
            job.Settings.ErpNamehabilityEnabled = cs.JobAccounting.ERPNameHability;

            return job;
        }

        private void LoadAuthInfo(PrintJob job, AgentSettings settings, ControlSettings cs)
        {
            job.Settings.PinAuthentication = settings.UsePinAuthentication;
            job.Settings.ForceLocalAuthentication = settings.ForceLocalAuthentication;

            // Without a ForceAuthentication section, authentication is turned off and the domain
            // exception list is emptied. With one, a null DisabledDomains gives a single empty
            // entry.
            if (cs.ForceAuthentication != null)
            {
                var domains = cs.ForceAuthentication.DisabledDomains ?? "";
                job.Settings.AuthenticationDomainException =
                    domains.Split(";").ToList();

                job.Settings.EnableAuthentication = cs.ForceAuthentication.Enable;
                JobContext.Logger.Debug("Domain exception list for authentication: \"{0}\"", domains);
            }
            else
            {
                job.Settings.EnableAuthentication = false;
                job.Settings.AuthenticationDomainException.Clear();
            }

            LoadAuthUserException(job, settings);
        }

        private static void LoadAuthUserException(PrintJob job, AgentSettings settings)
        {
            // An empty setting returns before the clear, so the list keeps any entries it already
            // had.
            if (settings.AuthenticationExceptionList.Length == 0)
            {
                return;
            }

            job.Settings.AuthenticationUserException.Clear();
            var exceptions = settings.AuthenticationExceptionList.Split(";").ToList();
            foreach (var s in exceptions)
            {
                try
                {
                    var split = s.Split("@");
                    // Each entry must be name@domain: "user@corp" gives Name user and Domain corp.
                    // An entry without @ throws on split[1] and is logged and skipped while the
                    // others still load. Parts after a second @ are dropped.
                    job.Settings.AuthenticationUserException.Add(new User { Name = split[0], Domain = split[1] });
                }
                catch (Exception)
                {
                    JobContext.Logger.Error("Setting AuthenticationExceptionList has a wrong format");
                }
            }
        }

        private static void LoadSecurePrintInfo(PrintJob job, AgentSettings settings, ToolSettings toolSettings)
        {
            // Local secure print needs both the tool setting and the printer's flag; optional
            // secure print follows the tool setting alone.
            job.SecurePrint.LocalSecurePrintEnabled = toolSettings.EnableSecurePrint && job.PrinterInfo.EnableSecurePrint;
            job.SecurePrint.OptionalSecurePrint = toolSettings.EnableRetainOrPrint;
            LoadLocalSecurePrintException(job, settings);
        }

        private static void LoadLocalSecurePrintException(PrintJob job, AgentSettings settings)
        {
            // Same rules as the authentication exception list: an empty setting leaves the list
            // alone, and each name@domain entry is parsed on its own.
            if (settings.LocalSecurePrintExceptionList.Length == 0)
            {
                return;
            }

            job.SecurePrint.LocalSecurePrintUserException.Clear();
            var exceptions = settings.LocalSecurePrintExceptionList.Split(";").ToList();
            foreach (var s in exceptions)
            {
                try
                {
                    var split = s.Split("@");
                    job.SecurePrint.LocalSecurePrintUserException.Add(new User { Name = split[0], Domain = split[1] });
                }
                catch (Exception)
                {
                    JobContext.Logger.Error("Setting LocalSecurePrintExceptionList has a wrong format");
                }
            }
        }

        private async Task LoadChargebackInfo(PrintJob job, ControlSettings cs, CancellationToken cToken)
        {
            // Accounts are fetched only when account selection is enabled; otherwise Accounts
            // keeps its prior value.
            job.Chargeback.ChargebackPopUpEnabled = cs.SelectableAccountsEnabled;
            if (!job.Chargeback.ChargebackPopUpEnabled)
            {
                JobContext.Logger.Debug("Account selection is disabled");
                return;
            }

            JobContext.Logger.Debug("Account selection is enabled");
            var response = await chargebackAccountsManager.GetAccounts(cToken, false);
            job.Chargeback.Accounts = response.Data;
        }

        private static void LoadSessionMemory(PrintJob job, ControlSettings cs)
        {
            // A missing or disabled section returns without touching the job, so Enabled and the
            // other session fields keep their prior values.
            if (cs.SessionMemory == null || !cs.SessionMemory.Enable)
            {
                JobContext.Logger.Debug("Session memory is disabled in the Portal360");
                return;
            }
            job.SessionMemory.Enabled = true;
            job.SessionMemory.TimerApp = TimeSpan.FromSeconds(cs.SessionMemory.TimerApp);
            // Only the exact lowercase "exclude" selects Exclude. Null or any other text,
            // including "Exclude", gives Include.
            job.SessionMemory.Behavior = cs.SessionMemory.FilterAppRule == "exclude" ? MemorySessionTypes.Exclude : MemorySessionTypes.Include;

            // An empty list leaves any existing expressions in place.
            if (!string.IsNullOrEmpty(cs.SessionMemory.FilterAppList))
            {
                job.SessionMemory.Expressions = cs.SessionMemory.FilterAppList.Split(";").ToList();
            }
            JobContext.Logger.Debug("Session memory rules: {0}. List: {1}", job.SessionMemory.Behavior, cs.SessionMemory.FilterAppList);
        }
    }
}
