/*
 * Holds the agent's file paths, tool locations, service names, ports and log template, chosen per
 * operating system. Expression-bodied members recompute on every access. Members with initializers
 * are computed once, when the type initializes. On Windows, the work folder comes from
 * settings.json. Static initializers run in declaration order, so LoadWorkFolder relies only on
 * constants and expression-bodied members.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models.Settings;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using static CalleNix.Domain.Commons.IChmod;

namespace CalleNix.Domain.Defaults
{
    [ExcludeFromCodeCoverage(Justification = "This class only has property definitions")]
    public static class ServiceDefaults
    {
        /// <summary>
        /// Read once per process, so a change to Workfolder in settings.json takes effect only
        /// after a restart.
        /// </summary>
        private static string WinWorkfolder { get; } = LoadWorkFolder();

        public const string CupsSettingsFolder = "/etc/cups";
        /// <summary>
        /// Every non-Linux system gets the /private path.
        /// </summary>
        public static string UnixSocketPath => RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "/var/tmp/agent.sock" : "/private/var/tmp/agent.sock";
        /// <summary>
        /// Every non-Linux system gets the libexec location. The trailing slash does not change
        /// what Path.Combine produces below.
        /// </summary>
        public static string CupsPath => RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "/usr/lib/cups" : "/usr/libexec/cups/";
        public static string FiltersPath => Path.Combine(CupsPath, "filter");
        /// <summary>
        /// "original" subfolders sit beside the filters and backends directories that are in use.
        /// </summary>
        public static string OriginalFiltersPath => Path.Combine(FiltersPath, "original");
        public static string BackendsPath => Path.Combine(CupsPath, "backend");
        public static string OriginalBackendsPath => Path.Combine(BackendsPath, "original");
        /// <summary>
        /// The Windows settings root is fixed. Only the work folder can be moved through
        /// settings.json.
        /// </summary>
        public const string WinSystemAgentPath = @"C:\Windows\System32\config\systemprofile\AppData\Roaming\torrelio-print-agent";
        public const string WindowsRegOldAgentKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\JalvaTec\torrelioPrint\Agent";
        public const string WindowsRegAgentKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\JalvaTec\torrelioPrint\AgentV6";
        /// <summary>
        /// Unix tools are referenced by absolute path, so none of them depend on PATH.
        /// </summary>
        public const string LpStat = "/usr/bin/lpstat";
        public const string LpOptions = "/usr/bin/lpoptions";
        public const string LpCancel = "/usr/bin/cancel";
        public const string Lp = "/usr/bin/lp";
        public const string LpAdmin = "/usr/sbin/lpadmin";
        public const string TorrelioIppTools = "/usr/lib/torrelio-print-agent/torrelio-ipp-tools";
        public const string AvahiBrowse = "/usr/bin/avahi-browse";
        public const string Systemctl = "/usr/bin/systemctl";
        public const string Chown = "/usr/bin/chown";

        public const string CupsService = "cups";
        public const string MonitorService = "torrelio-print-agent-monitor";
        public const string TorrelioBackendScheme = "torrelio";
        public const string ProductName = "TORRELIO Print Agent";
        public const string ServiceName = "CalleNix";

        /// <summary>
        /// Windows uses the configured or default folder; every other system uses a fixed path.
        /// </summary>
        public static string WorkFolder => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WinWorkfolder : "/var/lib/torrelio-print-agent";
        /// <summary>
        /// On Windows this is built from the constant, so it does not follow the configured work
        /// folder.
        /// </summary>
        public static string SettingsFolder => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? Path.Combine(WinSystemAgentPath, "settings") : "/etc/torrelio-print-agent/";
        /// <summary>
        /// Every folder built from WorkFolder moves with the Windows Workfolder setting.
        /// </summary>
        public static string BillingFolder => Path.Combine(WorkFolder, "billing");
        public static string LocalSecurePrintBillingFolder => Path.Combine(WorkFolder, "locally-retained-jobs");
        public static string PrintLogsFolder => Path.Combine(WorkFolder, "print-log");
        public static string StatusLogsFolder => Path.Combine(WorkFolder, "status-log");
        public static string MaxJobWarningFolder => Path.Combine(WorkFolder, "logs-max-job");
        public static string CupsPrintersPath => Path.Combine(CupsSettingsFolder, "printers.conf");
        public static string ToolSettingsJsonPath => Path.Combine(SettingsFolder, "tool-settings.json");
        public static string CertificateSettingsJsonPath => Path.Combine(SettingsFolder, "cert-settings.json");
        public static string AgentSettingsJsonPath => Path.Combine(SettingsFolder, "settings.json");
        /// <summary>
        /// The dot-prefixed names make these hidden files on Unix.
        /// </summary>
        public static string LastNplFilePath => Path.Combine(SettingsFolder, ".last-npl");
        public static string LastPrinterIdFilePath => Path.Combine(SettingsFolder, ".last-printer-id");
        public static string LastEcoTonerFilePath => Path.Combine(SettingsFolder, ".last-ecotoner");
        public static string SecurePrintContingencyCachePath => Path.Combine(SettingsFolder, ".secure-print-cache");
        public static string AgentProxySettingsJsonPath => Path.Combine(SettingsFolder, "proxy-settings.json");
        public static string AboutSettingsJsonPath => Path.Combine(SettingsFolder, "about.json");
        public static string KnownHashesPath => Path.Combine(SettingsFolder, ".torrelio-known-hashes");
        public static string StrongNamePath => Path.Combine(SettingsFolder, ".strong-name");
        /// <summary>
        /// Unlike its neighbours, this is evaluated once, when the type initializes.
        /// </summary>
        public static string CertificateFile { get; } = Path.Combine(SettingsFolder, "certificate.pfx");
        public static string JwtSecretPath => Path.Combine(SettingsFolder, ".jwt-secret");
        public static string ControlSettingsPath => Path.Combine(SettingsFolder, ".control-settings");
        public static string PrintQueuesPath => Path.Combine(SettingsFolder, "print-queues.json");
        public static string SecurePrintInputFolder => Path.Combine(WorkFolder, "releaser");
        public static string SecurePrintOutputFolder => Path.Combine(WorkFolder, "spool");
        public static string SaveSpoolFolder => Path.Combine(WorkFolder, "save-spool");
        public static string NPLBackupFolder => Path.Combine(WorkFolder, "npl-backup");
        public static string TempConversionFolder => Path.Combine(WorkFolder, "temp-conversion");
        public static string AESKeyPath => Path.Combine(SettingsFolder, "aes.key");
        public static string AESNoncePath => Path.Combine(SettingsFolder, "data.dat");
        public static string AESKeyProxyPath => Path.Combine(SettingsFolder, "proxykey.json");
        public static string UnixFontsPath => "/usr/lib/torrelio-print-agent/fonts";
        public static string CupsMonitorPath { get; } = "CUPSMonitor";
        public const string TORRELIOConvertedJob = "TORRELIOConvertedJob";
        /// <summary>
        /// Owner gets read, write and execute, while group and others get read and execute. That is
        /// chmod 755.
        /// </summary>
        public static ChmodPermissions CupsFlags => ChmodPermissions.UserRead | ChmodPermissions.UserWrite | ChmodPermissions.UserExecute |
                                ChmodPermissions.GroupRead | ChmodPermissions.GroupExecute | ChmodPermissions.OtherRead | ChmodPermissions.OtherExecute;

        /// <summary>
        /// 9100 is the usual raw TCP printing port.
        /// </summary>
        public const int PrintersDefaultTcpIpPort = 9100;
        public const int TorrelioPrintHostPort = 56569;
        public const int TorrelioPrintReleaserPort = 56570;

        public const int CalleNixPortHttp = 56564;
        public const int CalleNixPortHttps = 56571;

        public const string LogTemplate = "{ThreadId}; [{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}";

        private static string LoadWorkFolder()
        {
            // Non-Windows systems, or a missing settings file, use the default folder without
            // reading anything.
            if(!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || !File.Exists(AgentSettingsJsonPath)) return DefaultSettings.DefaultWinWorkfolder;

            // Read and parse errors fall back to the default, so ServiceDefaults stays usable.
            try
            {
            string fileContents = File.ReadAllText(AgentSettingsJsonPath);
            JsonNode? rawObject = JsonNode.Parse(fileContents);
            if (rawObject == null) return DefaultSettings.DefaultWinWorkfolder;
            // The key match is case-sensitive, and a JSON null counts as missing. A root that is
            // an array throws on this indexer, and the catch below turns that into the default.
            JsonNode? workfolder = rawObject["Workfolder"];
            return workfolder != null ? workfolder.ToString() : DefaultSettings.DefaultWinWorkfolder;
            }
            catch (Exception)
            {
                return DefaultSettings.DefaultWinWorkfolder;
            }
        }
    }
}
