/*
 * Builds the Serilog loggers used by the service: the global Log and ServerLog loggers, which
 * write files into a dated folder, and a per-job logger stored in JobContext.InternalLogger. The
 * static paths read the tool settings JSON file directly and fall back to defaults, while job
 * setup reads the injected options monitor. RollLoggers closes both global loggers, zips each
 * earlier dated folder and then deletes it. Logging stays silent after a roll until
 * SetupGlobalLogger runs again. A shared lock keeps teardown and rebuild from interleaving.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings;
using Serilog;
using Serilog.Events;

namespace CalleNix.Domain.Features.Loggers;

public partial class LogHelper(IOptionsMonitor<ToolSettings> settings, IRuntimeHelper runtimeHelper)
    : ILogHelper
{
    /// <summary>
    /// Serializes the close-and-rebuild of Log and ServerLog, so a roll and a setup cannot run at
    /// the same time.
    /// </summary>
    private static readonly object LoggerLocker = new object();

    /// <summary>
    /// Matches folder names made of four, two and two digits joined by hyphens, which is the shape
    /// GetDailyLogFolder creates.
    /// </summary>
    private static readonly Regex DateRx = DateRegex();

    /// <summary>
    /// Captured once per process, so the service and server log file names stay the same even when
    /// SetupGlobalLogger runs again.
    /// </summary>
    private static readonly DateTime StartupDate = DateTime.Now;

    /// <summary>
    /// Fallback used when the settings file is missing, fails to parse or parses to null: the
    /// default trace path at Error level.
    /// </summary>
    private static readonly ToolSettings DefaultLogSettings = new()
    {
        TracePath = DefaultSettings.TracePath,
        TraceLevel = ToolSettings.TraceLevels.ERROR
    };

    public static void SetupGlobalLogger()
    {
        try
        {
            var logSettings = GetLogSettings();

            // Both loggers are closed before the settings are checked, so an OFF level or a blank
            // path leaves them silent instead of still writing with the old settings.
            lock (LoggerLocker)
            {
                Log.CloseAndFlush();
                ServerLog.CloseAndFlush();

                if (logSettings.TraceLevel >= ToolSettings.TraceLevels.OFF ||
                    string.IsNullOrWhiteSpace(logSettings.TracePath))
                    return;

                var serviceLogPath = GetServiceLogPath(logSettings.TracePath);
                // Writes a single file with no rolling, capped at 1 << 30 = 1,073,741,824 bytes;
                // errors also go to the Windows event log sink and to the in-memory error buffer.
                Log.Logger = new LoggerConfiguration()
                    .MinimumLevel.Is(logSettings.TraceLevel)
                    .Enrich.WithThreadId()
                    .WriteTo.File(serviceLogPath, rollingInterval: RollingInterval.Infinite, outputTemplate: ServiceDefaults.LogTemplate, retainedFileCountLimit: 31, fileSizeLimitBytes: 1 << 30)
                    .WriteTo.Sink(new WindowsEventSink())
                    .WriteTo.Sink(new ErrorLogsSink())
                    .CreateLogger();

                var serverLogPath = GetServerLogPath(logSettings.TracePath);
                // Same setup as the service logger, except that FromLogContext adds properties
                // pushed onto Serilog's LogContext, and it uses the server template and file name.
                ServerLog.Logger = new LoggerConfiguration()
                    .MinimumLevel.Is(logSettings.TraceLevel)
                    .Enrich.WithThreadId()
                    .Enrich.FromLogContext()
                    .WriteTo.File(serverLogPath, rollingInterval: RollingInterval.Infinite, outputTemplate: ServiceDefaults.ServerLogTemplate, retainedFileCountLimit: 31, fileSizeLimitBytes: 1 << 30)
                    .WriteTo.Sink(new WindowsEventSink())
                    .WriteTo.Sink(new ErrorLogsSink())
                    .CreateLogger();
            }
        }
        catch (Exception ex)
        {
            // Setup failures cannot go through the loggers being built, so they are written to the
            // Windows event log.
            WriteErrorEvent(ex.Message);
        }
    }

    private static ToolSettings GetLogSettings()
    {
        if (!File.Exists(ServiceDefaults.ToolSettingsJsonPath))
            return DefaultLogSettings;

        try
        {
            var toolSettingsJsonText = File.ReadAllText(ServiceDefaults.ToolSettingsJsonPath);
            var json = JsonNode.Parse(toolSettingsJsonText);

            return ParseToolSettings(json);
        }
        catch (Exception ex)
        {
            WriteErrorEvent(ex.Message);
        }

        return DefaultLogSettings;
    }

    /// <summary>
    /// Writes to the Windows Application event log under the service name and does nothing on other
    /// platforms. Failures are printed to standard error rather than thrown, because this method is
    /// itself called from catch blocks.
    /// </summary>
    public static void WriteErrorEvent(string msg)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return;

        try
        {
            using var eventLog = new EventLog("Application");
            eventLog.Source = ServiceDefaults.WinServiceName;
            eventLog.WriteEntry(msg ?? "", EventLogEntryType.Error);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
        }
    }

    public static void RollLoggers()
    {
        try
        {
            var logSettings = GetLogSettings();
            if (logSettings.TraceLevel >= ToolSettings.TraceLevels.OFF ||
                string.IsNullOrWhiteSpace(logSettings.TracePath))
                return;

            // Returns before closing the loggers if the trace folder is missing.
            if (!Directory.Exists(logSettings.TracePath))
                return;

            // Today's folder is excluded from compression, because it is still being written to.
            var date = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            lock (LoggerLocker)
            {
                Log.CloseAndFlush();
                ServerLog.CloseAndFlush();

                // Compress and delete older log directories
                var logsToDelete = Directory.GetDirectories(logSettings.TracePath)
                    .Select(d => new DirectoryInfo(d)) // Convert paths to DirectoryInfo for access to properties
                    .Where(d => d.Name != date && DateRx.IsMatch(d.Name))
                    .ToList();
                foreach (var logFolder in logsToDelete)
                {
                    // File.Create overwrites any existing zip with the same folder name.
                    using var fsOut = File.Create(Path.Combine(logSettings.TracePath, string.Concat(logFolder.Name, ".zip")));
                    using var zipStream = new ZipOutputStream(fsOut);

                    zipStream.SetLevel(1); // 0-9, 9 being the highest level of compression

                    // Passing the folder as both root and current folder makes every entry name
                    // relative to it.
                    ZipFolder(logFolder.FullName, logFolder.FullName, zipStream);
                    zipStream.Finish();
                    zipStream.Close();

                    // An exception ends the whole loop, so this folder and any later ones are kept
                    // for a later roll.
                    Directory.Delete(logFolder.FullName, true);
                }
            }
        }
        catch (Exception e)
        {
            WriteErrorEvent(e.Message);
        }
    }

    /// <summary>
    /// Creates the job logger for the current JobContext and returns its file path. It returns an
    /// empty string when job logging is off or setup fails. At SERVICE level or above, or with no
    /// trace path, it installs a logger with no sinks, so job log calls are discarded.
    /// </summary>
    public string SetupJobLog(string jobId)
    {
        try
        {
            var logLevel = settings.CurrentValue.TraceLevel;
            if (logLevel >= ToolSettings.TraceLevels.SERVICE ||
                string.IsNullOrWhiteSpace(settings.CurrentValue.TracePath))
            {
                JobContext.InternalLogger.Value?.Dispose();
                JobContext.InternalLogger.Value = new LoggerConfiguration().CreateLogger();
                return string.Empty;
            }

            var folderPath = GetDailyLogFolder(settings.CurrentValue.TracePath);
            var jobLogPath = Path.Combine(folderPath, string.Concat("job", jobId));

            // On Windows a time suffix is added, so job42 started at 14:05:09 writes to
            // job42-14-05-09.log; on other platforms the file is job42.log.
            if (runtimeHelper.IsOSPlatform(OSPlatform.Windows))
                jobLogPath += string.Concat("-", DateTime.Now.ToString("HH-mm-ss", CultureInfo.InvariantCulture));

            jobLogPath += ".log";
            JobContext.InternalLogger.Value = new LoggerConfiguration()
                .MinimumLevel.Is(logLevel)
                .Enrich.WithThreadId()
                .WriteTo.File(jobLogPath, rollingInterval: RollingInterval.Infinite, outputTemplate: ServiceDefaults.LogTemplate, retainedFileCountLimit: 31, fileSizeLimitBytes: 1 << 30)
                .WriteTo.Sink(new WindowsEventSink())
                .CreateLogger();

            return jobLogPath;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error setting up logger");
        }

        return string.Empty;
    }

    /// <summary>
    /// Disposing the job logger flushes its file. The disposed instance stays in InternalLogger
    /// until the next SetupJobLog replaces it.
    /// </summary>
    public void CloseJobLog()
    {
        JobContext.InternalLogger.Value?.Dispose();
    }

    /// <summary>
    /// Recursively adds files to the zip, subfolders before the current folder's own files, with
    /// entry names taken relative to rootFolder. At the root the relative path is just "/".
    /// </summary>
    public static void ZipFolder(string rootFolder, string currentFolder, ZipOutputStream zStream)
    {
        var subFolders = Directory.GetDirectories(currentFolder);
        foreach (var folder in subFolders)
            ZipFolder(rootFolder, folder, zStream);

        var relativePath = currentFolder.Substring(rootFolder.Length) + "/";

        if (relativePath.Length > 1)
        {
            var dirEntry = new ZipEntry(relativePath)
            {
                DateTime = DateTime.Now
            };
            // Directories don't need to be written with data
        }

        var files = Directory.GetFiles(currentFolder);
        foreach (var filePath in files)
            AddFileToZip(zStream, relativePath, filePath);
    }

    /// <summary>
    /// Copies the file into a new zip entry in 4096-byte chunks. A relative path of length 1 (the
    /// root "/") is dropped, so root files get their bare file name.
    /// </summary>
    private static void AddFileToZip(ZipOutputStream zStream, string relativePath, string file)
    {
        var buffer = new byte[4096];

        var fileRelativePath = (relativePath.Length > 1 ? relativePath : string.Empty) + Path.GetFileName(file);
        var entry = new ZipEntry(fileRelativePath)
        {
            DateTime = DateTime.Now
        };
        zStream.PutNextEntry(entry);

        using var fs = File.OpenRead(file);
        int sourceBytes;
        do
        {
            // The last read returns 0 and writes nothing, which ends the loop.
            sourceBytes = fs.Read(buffer, 0, buffer.Length);
            zStream.Write(buffer, 0, sourceBytes);
        } while (sourceBytes > 0);
    }

    /// <summary>
    /// Returns the base folder joined with today's yyyy-MM-dd name; CreateDirectory does nothing if
    /// that folder already exists.
    /// </summary>
    private static string GetDailyLogFolder(string baseLogFolder)
    {
        var date = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var path = Path.Combine(baseLogFolder, date);

        // On Unix the folder is created with read, write and execute for the owner and group only.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            Directory.CreateDirectory(path);
        else
            Directory.CreateDirectory(path,
                UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute |
                UnixFileMode.GroupRead | UnixFileMode.GroupWrite | UnixFileMode.GroupExecute);

        return path;
    }

    /// <summary>
    /// Starts from the defaults and overrides only the keys that are present: TracePath as its
    /// text, and TraceLevel only when its text parses as an int, which is then cast to TraceLevels.
    /// </summary>
    private static ToolSettings ParseToolSettings(JsonNode? json)
    {
        if (json is null)
        {
            // In case the settings file cannot be properly read, use default settings
            return DefaultLogSettings;
        }

        var toolSettings = new ToolSettings
        {
            TracePath = DefaultSettings.TracePath,
            TraceLevel = ToolSettings.TraceLevels.ERROR
        };

        var tracePath = json["TracePath"];
        if (tracePath is not null)
        {
            toolSettings.TracePath = tracePath.ToString();
        }

        var traceLevel = json["TraceLevel"];
        if (traceLevel is not null && int.TryParse(traceLevel.ToString(), out var traceLevelInt))
        {
            toolSettings.TraceLevel = (ToolSettings.TraceLevels)traceLevelInt;
        }

        return toolSettings;
    }

    /// <summary>
    /// The folder is today's date, but the file name uses StartupDate to the second, so a rebuild
    /// on the same day reopens the same file.
    /// </summary>
    private static string GetServiceLogPath(string logsFolder)
    {
        var folderPath = GetDailyLogFolder(logsFolder);
        var date = StartupDate.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
        return Path.Combine(folderPath, "service" + $"-{date}" + ".log");
    }

    private static string GetServerLogPath(string logsFolder)
    {
        var folderPath = GetDailyLogFolder(logsFolder);
        var date = StartupDate.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
        return Path.Combine(folderPath, "server" + $"-{date}" + ".log");
    }

    [GeneratedRegex("^[0-9]{4}-[0-9]{2}-[0-9]{2}$")]
    private static partial Regex DateRegex();
}
