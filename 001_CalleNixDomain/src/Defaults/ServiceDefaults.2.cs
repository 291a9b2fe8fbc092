/*
 * Holds file paths, tool locations, service names, ports and other constants for the agent, and
 * most OS choices are made each time a member is read. Config, key and cache files are built on
 * SettingsFolder, while spool, billing and log folders are built on WorkFolder. CUPS paths are
 * built on CupsPath and CupsSettingsFolder. Getters that branch on OS throw NotSupportedException
 * on an OS they do not list, though a few return a default instead. Nothing here creates the
 * folders or files it names.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using CalleNix.Domain.Commons;
using static CalleNix.Domain.Commons.IChmod;

namespace CalleNix.Domain.Defaults;

[ExcludeFromCodeCoverage]
public static class ServiceDefaults
{
    public static string StrongNamePath
    {
        get
        {
            // The strong-name file lives in the root or system account's own profile, not in
            // SettingsFolder; on Windows it sits under Local, not under Roaming like the settings.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return Path.Combine("/root/", ".torrelio-strong-name");

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return Path.Combine(@"C:\Windows\System32\config\systemprofile\AppData\Local", ".torrelio-strong-name");

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return Path.Combine("/var/root/", ".torrelio-strong-name");

            throw new NotSupportedException("Unsupported OS");
        }
    }

    // LAST PRINTED JOB
    public static string LastNplFilePath => Path.Combine(SettingsFolder, ".last-npl");

    /// <summary>
    /// Example on Linux: SettingsFolder is /etc/torrelio-print-agent/, so this is
    /// /etc/torrelio-print-agent/.last-ecotoner. The path is rebuilt, with an OS check, on each
    /// read.
    /// </summary>
    public static string LastEcoTonerFilePath => Path.Combine(SettingsFolder, ".last-ecotoner");

    public static string SecurePrintContingencyCachePath =>
        Path.Combine(SettingsFolder, ".secure-print-contingency-cache");

    public static string VirtualQueuesContingencyCachePath =>
        Path.Combine(SettingsFolder, ".virtual-queues-contingency-cache");

    public static string ControlSettingsPath => Path.Combine(SettingsFolder, ".control-settings");

    public static string VirtualQueuesTokensQueue => Path.Combine(SettingsFolder, "cloud-release-tokens");


    // EF SQLITE
    public static string SqliteDbPath => Path.Combine(SettingsFolder, "local-settings.sqlite");

    // DEPRECATED
    public static string ToolSettingsJsonPath => Path.Combine(SettingsFolder, "tool-settings.json");

    public static string CertificateSettingsJsonPath => Path.Combine(SettingsFolder, "cert-settings.json");
    /// <summary>
    /// WinWorkFolderHelper reads the Workfolder value from this file to decide WorkFolder on
    /// Windows, so this path must not depend on WorkFolder.
    /// </summary>
    public static string AgentSettingsJsonPath => Path.Combine(SettingsFolder, "settings.json");
    public static string DatabaseSettingsJsonPath => Path.Combine(SettingsFolder, "database-settings.json");
    public static string AgentProxySettingsJsonPath => Path.Combine(SettingsFolder, "proxy-settings.json");
    public static string AboutSettingsJsonPath => Path.Combine(SettingsFolder, "about.json");
    public static string MappedQueuesPath => Path.Combine(SettingsFolder, "mapped-queues.json");
    public static string AESKeyPath => Path.Combine(SettingsFolder, "aes.key");
    public static string AESNoncePath => Path.Combine(SettingsFolder, "data.dat");
    public static string AESKeyProxyPath => Path.Combine(SettingsFolder, "proxykey.json");
    /// <summary>
    /// Unlike the paths around it, this one is computed once, on first use, and keeps the
    /// SettingsFolder value found at that time.
    /// </summary>
    public static string CertificateFile { get; } = Path.Combine(SettingsFolder, "certificate.pfx");
    public static string JwtSecretPath => Path.Combine(SettingsFolder, ".jwt-secret");

    public static string WorkFolder
    {
        get
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return "/var/lib/torrelio-print-agent";

            // The Windows work folder comes from settings.json through WinWorkFolderHelper and is
            // cached there, so it can differ from the fixed Roaming path used for SettingsFolder.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return WinWorkFolderHelper.WinWorkfolder;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return "/opt/torrelio-print-agent/workfolder";

            throw new NotSupportedException("Unsupported OS");
        }
    }

    public static string SettingsFolder
    {
        get
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return "/etc/torrelio-print-agent/";

            // Path.Combine with one argument returns that argument unchanged. The Linux value ends
            // with a slash and the macOS one does not, and Path.Combine handles either form.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return Path.Combine(@"C:\Windows\System32\config\systemprofile\AppData\Roaming\torrelio-print-agent\settings");

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return "/opt/torrelio-print-agent/settings";

            throw new NotSupportedException("Unsupported OS");
        }
    }

    /// <summary>
    /// Example on Linux: WorkFolder is /var/lib/torrelio-print-agent, so this is
    /// /var/lib/torrelio-print-agent/billing; the folders below follow the same pattern.
    /// </summary>
    public static string BillingFolder => Path.Combine(WorkFolder, "billing");
    public static string LocalSecurePrintBillingFolder => Path.Combine(WorkFolder, "locally-retained-jobs");
    public static string PrintLogsFolder => Path.Combine(WorkFolder, "print-log");
    public static string StatusLogsFolder => Path.Combine(WorkFolder, "status-log");
    public static string MaxJobWarningFolder => Path.Combine(WorkFolder, "logs-max-job");
    public static string SecurePrintInputFolder => Path.Combine(WorkFolder, "releaser");
    public static string SecurePrintOutputFolder => Path.Combine(WorkFolder, "spool");
    public static string SaveSpoolFolder => Path.Combine(WorkFolder, "save-spool");
    public static string NPLBackupFolder => Path.Combine(WorkFolder, "npl-backup");
    public static string TempConversionFolder => Path.Combine(WorkFolder, "temp-conversion");
    public static string UploadedSplsFolder => Path.Combine(WorkFolder, "uploaded-spls");


    /// <summary>
    /// On Linux and macOS this is /etc/cups/printers.conf.
    /// </summary>
    public static string CupsPrintersPath => Path.Combine(CupsSettingsFolder, "printers.conf");

    public static string UnixFontsPath
    {
        get
        {
            // There is no Windows branch, so reading this on Windows throws NotSupportedException.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return "/usr/lib/torrelio-print-agent/fonts";

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return "/opt/torrelio-print-agent/share/fonts";

            throw new NotSupportedException("Unsupported OS");
        }
    }

    /// <summary>
    /// These registry paths start with the HKEY_LOCAL_MACHINE hive name; callers get the full
    /// string, not an opened key.
    /// </summary>
    public static string WindowsRegAgentKey =>
        @"HKEY_LOCAL_MACHINE\SOFTWARE\JalvaTec\torrelioPrint\Agent";
    public static string ReleaserRegKey => @"HKEY_LOCAL_MACHINE\SOFTWARE\JalvaTec\torrelioPrint\Releaser";


    /// <summary>
    /// These are fixed absolute paths to CUPS and system tools with no OS check, returned as they
    /// are on any platform.
    /// </summary>
    public static string LpStat => "/usr/bin/lpstat";
    public static string LpOptions => "/usr/bin/lpoptions";
    public static string LpCancel => "/usr/bin/cancel";
    public static string Lp => "/usr/bin/lp";
    public static string LpAdmin => "/usr/sbin/lpadmin";
    public static string Systemctl => "/usr/bin/systemctl";
    public static string TorrelioIppTools => "/usr/lib/torrelio-print-agent/torrelio-ipp-tools";

    public static string Chown
    {
        get
        {
            // chown is in /usr/bin on Linux and in /usr/sbin on macOS; any other OS throws.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return "/usr/bin/chown";

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return "/usr/sbin/chown";

            throw new NotSupportedException("Unsupported OS");
        }
    }

    public static string CupsService
    {
        get
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return "cups"; // without .service suffix

            // On macOS this returns the launchd plist path instead of a service name.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return "/System/Library/LaunchDaemons/org.cups.cupsd.plist";

            throw new NotSupportedException("Unsupported OS");
        }
    }

    public static string AsposeLicensePath
    {
        get
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return "/usr/lib/torrelio-print-agent/service/Aspose.Total.NET.lic";

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // On Windows the license file is expected next to the entry assembly's file, so an
                // entry assembly in folder X gives X\Aspose.Total.NET.lic.
                var assemblyPath = Assembly.GetEntryAssembly().Location;
                return Path.Combine(Path.GetDirectoryName(assemblyPath), "Aspose.Total.NET.lic");
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return "/opt/torrelio-print-agent/share/Aspose.Total.NET.lic";

            throw new NotSupportedException("Unsupported OS");
        }
    }

    public static string MonitorService => "torrelio-print-agent-monitor";

    public static string TorrelioBackendScheme => "torrelio";

    // Should be equal for all supported platforms
    public static string CupsSettingsFolder => "/etc/cups";
    public static string CupsPpdPath => "/etc/cups/ppd/";
    /// <summary>
    /// Every OS other than Linux, Windows included, gets the libexec location.
    /// </summary>
    public static string CupsPath => RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
        ? "/usr/lib/cups"
        : "/usr/libexec/cups/";

    public static string BackendsPath => Path.Combine(CupsPath, "backend");
    public static string FiltersPath => Path.Combine(CupsPath, "filter");


    public static string VirtualQueuesBackend => "nddvq";
    /// <summary>
    /// Example: on Linux this is /usr/lib/cups/backend/nddvq, and on macOS it is
    /// /usr/libexec/cups/backend/nddvq.
    /// </summary>
    public static string VirtualQueuesBackendPath => Path.Combine(BackendsPath, VirtualQueuesBackend);

    /// <summary>
    /// Unlike SettingsFolder, this uses the ApplicationData folder of whichever account runs the
    /// process, so it differs from user to user.
    /// </summary>
    public static string UiCallerAppDataPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "torrelio-print-agent");

    public static string UiCallerSettingsPath => Path.Combine(UiCallerAppDataPath, "settings.json");
    public static string UiCallerLogPath => Path.Combine(UiCallerAppDataPath, "ui-caller.log");

    public static string PopupPath
    {
        get
        {
            // Windows and the fallback both return a bare file name with no folder; only macOS
            // gets an absolute path into the app bundle, and no OS throws here.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return "CalleNixPopup.exe";

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return "/opt/torrelio-print-agent/bin/ui/CalleNixPopup.app/Contents/MacOS/CalleNixPopup";

            return "CalleNixPopup";
        }
    }

    public static string ProductName => "TORRELIO Print Agent";

    public static string WinServiceName => "CalleNix";
    public static string SystemdServiceName => "torrelio-print-agent-main";
    public static string TORRELIOConvertedJob => "TORRELIOConvertedJob";
    public static string TORRELIOIppJob => "TORRELIO_IPP";
    public static string TORRELIOWinPrintJob => "TORRELIO_WP";
    public static string TORRELIOReleaserJob => "TORRELIO_RELEASED";

    public static string Driverless => "Driverless CUPS Printing";
    public static string MicrosoftIppDriver => "Microsoft IPP Class Driver";

    public static string NulPort => "NUL";
    public static string RetentionGroupPortPrefix => "TORRELIO_";
    public static string RetentionGroupPortDefaultPrefix => "NDDRPT_Default";
    public static string WinPrintProcessorPrefix => "TORRELIO_";
    public static string OldWinPrintProcessorName => "CalleNix.PrintProcessor";

    public static int PrintersDefaultTcpIpPort => 9100;

    public static int TorrelioPrintHostPort => 56569; // TORRELIO Print PopUps
    public static int TorrelioPrintReleaserPort => 56570; // TORRELIO Print Releaser (server for updating local and remote jobs)
    public static int CalleNixPortHttp => 56564; // HTTP external API
    public static int CalleNixPortHttps => 56571; // HTTPS external API

    /// <summary>
    /// The admin and public HTTPS ports are separate from the 56xxx ports above.
    /// </summary>
    public static int CalleNixAdminPortHttps => 6571;
    public static int CalleNixPublicPortHttps => 6564;

    /// <summary>
    /// macOS uses /private/var/tmp; every other OS, Windows included, gets the path in the CUPS
    /// spool folder.
    /// </summary>
    public static string UnixHttpSocketPath =>
        RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "/private/var/tmp/agent.sock" : "/var/spool/cups/agent.sock";

    /// <summary>
    /// These hub path segments must match on both ends of a SignalR connection.
    /// </summary>
    public static string PopUpsHubPath => "PopUps";
    public static string PublicPopUpsHubPath => "PublicPopUps";

    /// <summary>
    /// This is a Serilog output template. {Properties} prints event properties not used in the
    /// message, {Level:u3} prints a three-letter upper-case level such as INF, and {Message:lj}
    /// prints the message with strings unquoted and objects as JSON.
    /// </summary>
    public static string LogTemplate => "{Properties}; [{Timestamp:HH:mm:ss}] [{Level:u3}] {Message:lj}{NewLine}{Exception}";
    /// <summary>
    /// This uses the same layout, with ClientIp and RequestId placed ahead of the time; they are
    /// filled from log-event properties with those names.
    /// </summary>
    public static string ServerLogTemplate => "{Properties}; [ClientIp: {ClientIp}]; [RequestId: {RequestId}]; [{Timestamp:HH:mm:ss}] [{Level:u3}] {Message:lj}{NewLine}{Exception}";

    /// <summary>
    /// This is octal 0755, or rwxr-xr-x: the owner can read, write and execute, and group and
    /// others can read and execute.
    /// </summary>
    public static ChmodPermissions CupsFlags
    {
        get =>
            ChmodPermissions.UserRead | ChmodPermissions.UserWrite | ChmodPermissions.UserExecute |
            ChmodPermissions.GroupRead | ChmodPermissions.GroupExecute |
            ChmodPermissions.OtherRead | ChmodPermissions.OtherExecute;
    }
}
