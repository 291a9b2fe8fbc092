/*
 * Configures Serilog output for a service-wide log and for per-job logs, both written into a
 * yyyy-MM-dd day folder under the trace path. It also archives earlier day folders into zip files.
 * The static methods read trace settings directly from the tool settings JSON file, while job logs
 * read them from the options monitor. SetupGlobalLogger and RollLoggers both close and flush the
 * global logger under the shared LoggerLocker, so a roll and a reconfiguration never overlap.
 * Failures in the static methods are reported through WriteErrorEvent instead of being thrown.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Extensions.Options;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CalleNix.Domain.Features.Loggers
{
    /// <summary>
    /// Provides methods to set up and manage logging for the application.
    /// Handles log rotation and archiving.
    /// </summary>
    public partial class LogHelper : ILogHelper
    {
        #region Constatnts and static members
        /// <summary>
        /// This lock is shared by SetupGlobalLogger and RollLoggers, so closing, rebuilding and
        /// zipping never run at the same time.
        /// </summary>
        private static readonly object LoggerLocker = new();

        private static readonly Regex DateRx = DateRegex();
        /// <summary>
        /// The value is captured once when the type is initialised, so every service log file this
        /// process creates carries the same start timestamp.
        /// </summary>
        private static readonly DateTime StartupDate = DateTime.Now;

        /// <summary>
        /// These are the fallback settings when the settings file is missing, unreadable or parses
        /// to null: the default trace path at ERROR level.
        /// </summary>
        private static readonly ToolSettings DefaultLogSettings = new()
        {
            TracePath = DefaultSettings.TracePath,
            TraceLevel = ToolSettings.TraceLevels.ERROR
        };
        #endregion

        private readonly IOptionsMonitor<ToolSettings> settings;
        private readonly IRuntimeHelper runtimeHelper;


        public LogHelper(IOptionsMonitor<ToolSettings> settings, IRuntimeHelper runtimeHelper)
        {
            this.settings = settings;
            this.runtimeHelper = runtimeHelper;
        }

        public static void SetupGlobalLogger()
        {
            try
            {
                ToolSettings logSettings = GetLogSettings();

                lock (LoggerLocker)
                {
                    // The previous global logger is flushed and closed before the check below, so
                    // a configuration that turns logging off also stops the old logger.
                    Log.CloseAndFlush();

                    // A level that compares at or above Information, or a blank path, leaves the
                    // global logger unconfigured. Only levels below Information produce a service
                    // log file.
                    if (logSettings.TraceLevel >= LogEventLevel.Information || string.IsNullOrWhiteSpace(logSettings.TracePath))
                    {
                        return;
                    }
                    string logPath = GetServiceLogPath(logSettings.TracePath);

                    // The global logger writes to the dated service file plus the two custom
                    // sinks.
                    Log.Logger = new LoggerConfiguration()
                        .MinimumLevel.Is(logSettings.TraceLevel)
                        .WriteTo.File(
                            logPath,
                            outputTemplate: "{ThreadId}; [{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}"
                        )
                        .WriteTo.Sink(new WindowsEventSink())
                        .WriteTo.Sink(new ErrorLogsSink())
                        .CreateLogger();
                }
            }
            catch (Exception e)
            {
                WriteErrorEvent(e.Message);
            }
        }

        private static ToolSettings GetLogSettings()
        {
            if (File.Exists(ServiceDefaults.ToolSettingsJsonPath) == false)
            {
                return DefaultLogSettings;
            }

            try
            {
                // Only TracePath and TraceLevel are taken from the JSON. A read or parse error is
                // reported, and the defaults are returned.
                return ParseToolSettings(JsonNode.Parse(File.ReadAllText(ServiceDefaults.ToolSettingsJsonPath)));
            }
            catch (Exception ex)
            {
                WriteErrorEvent(ex.Message);
            }

            return DefaultLogSettings;
        }

        /// <summary>
        /// Writes an error event message.
        /// </summary>
        /// <param name="msg">The error message to log.</param>
        public static void WriteErrorEvent(string msg)
        {
            // Outside Windows the message goes to standard error instead of the Windows event log.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Console.Error.WriteLine(msg);
                return;
            }

            try
            {
                using EventLog evtLog = new EventLog("Application");
                evtLog.Source = "CalleNix";
                // A null message is written as an empty entry. If the event log cannot be written,
                // the exception text goes to standard error instead.
                evtLog.WriteEntry(msg ?? string.Empty, EventLogEntryType.Error);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Rolls the log files, archiving older logs into zip files and deleting the original log folders.
        /// </summary>
        public static void RollLoggers()
        {
            try
            {
                ToolSettings logSettings = GetLogSettings();
                // Today's folder is excluded below because the current logs are still being
                // written into it.
                string today = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
                lock (LoggerLocker)
                {
                    Log.CloseAndFlush();

                    // Only folders whose name is exactly in the yyyy-MM-dd digit pattern qualify,
                    // so other directories under the trace path are left alone.
                    IEnumerable<DirectoryInfo> directories = Directory.GetDirectories(logSettings.TracePath) // 1. List folders
                                                                        .Select(d => new DirectoryInfo(d)) // 2. Create DirectoryInfo wrapper
                                                                        .Where(d => d.Name != today && DateRx.IsMatch(d.Name)); // 3. Keep only those matching date pattern

                    foreach (DirectoryInfo dirInfo in directories)
                    {
                        // A yyyy-MM-dd folder becomes a zip of the same name plus .zip, placed
                        // beside it in the trace path. File.Create overwrites an existing zip of
                        // that name.
                        string zipFileName = Path.Combine(logSettings.TracePath, $"{dirInfo.Name}.zip");

                        using FileStream fsOut = File.Create(zipFileName);
                        using ZipOutputStream zipStream = new ZipOutputStream(fsOut);
                        zipStream.SetLevel(9);
                        // Passing the folder as both root and current makes the entry names
                        // relative to it.
                        ZipFolder(dirInfo.FullName, dirInfo.FullName, zipStream);

                        zipStream.Finish();
                        zipStream.Close();

                        // The folder is deleted only after its archive is finished. An exception
                        // in any iteration stops the remaining folders and is reported by the
                        // catch.
                        Directory.Delete(dirInfo.FullName, true);
                    }

                }
            }
            catch (Exception e)
            {
                WriteErrorEvent(e.Message);
            }
        }

        /// <summary>
        /// Sets up the job-specific logging.
        /// </summary>
        /// <param name="jobId">The ID of the job for which to set up logging.</param>
        public string SetupJobLog(string jobId)
        {
            try
            {
                var logLevel = settings.CurrentValue.TraceLevel;
                // At Debug or above, or with no trace path, the job logger is replaced by a logger
                // with no sinks, and an empty path is returned.
                if (logLevel >= LogEventLevel.Debug || string.IsNullOrWhiteSpace(settings.CurrentValue.TracePath))
                {
                    // The previous job logger is disposed first so that its file is released.
                    JobContext.InternalLogger.Value?.Dispose();
                    JobContext.InternalLogger.Value = new LoggerConfiguration().CreateLogger();
                    return string.Empty;
                }

                var filePath =
                    Path.Combine(GetDailyLogFolder(settings.CurrentValue.TracePath), "job" + jobId);

                if (runtimeHelper.IsOSPlatform(OSPlatform.Windows))
                {
                    // Only on Windows does the name get an HH-mm-ss suffix, for example
                    // job42-13-05-09.log. Elsewhere, repeated runs of the same job id share
                    // job42.log.
                    filePath += "-" + DateTime.Now.ToString("HH-mm-ss", CultureInfo.InvariantCulture);
                }

                filePath += ".log";

                // The new logger is stored in the JobContext slot, which CloseJobLog disposes.
                JobContext.InternalLogger.Value = new LoggerConfiguration()
                    .MinimumLevel.Is(logLevel)
                    .Enrich.WithThreadId()
                    .WriteTo.File(
                        filePath,
                        outputTemplate: "{ThreadId}; [{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}"
                    )
                    .WriteTo.Sink(new WindowsEventSink())
                    .CreateLogger();

                // The caller gets the log file path; an empty string means no job file was
                // configured or setup failed.
                return filePath;

            }
            catch (Exception e)
            {
                Log.Error(e, "Error setting up logger");
            }

            return string.Empty;
        }

        /// <summary>
        /// Closes the job-specific logging.
        /// </summary>
        public void CloseJobLog()
        {
            JobContext.InternalLogger.Value?.Dispose();
        }

        /// <summary>
        /// Recursively zips the contents of a folder.
        /// </summary>
        /// <param name="rootFolder">The root folder to start the zipping process.</param>
        /// <param name="currentFolder">The current folder being processed.</param>
        /// <param name="zStream">The zip output stream.</param>
        public static void ZipFolder(string rootFolder, string currentFolder, ZipOutputStream zStream)
        {
            // Subfolders are zipped first, depth first, before the files of the current folder.
            foreach (string subFolder in Directory.GetDirectories(currentFolder))
            {
                ZipFolder(rootFolder, subFolder, zStream);
            }

            // With root /logs/d and current /logs/d/sub this yields /sub/. For the root itself it
            // yields just /, which has length 1.
            string relativePath = currentFolder[rootFolder.Length..] + "/";
            if (relativePath.Length > 1)
            {
                ZipEntry dirEntry = new ZipEntry(relativePath)
                {
                    DateTime = DateTime.Now
                };
            }

            foreach (string fileName in Directory.GetFiles(currentFolder))
            {
                AddFileToZip(zStream, relativePath, fileName);
            }
        }

        private static void AddFileToZip(ZipOutputStream zStream, string relativePath, string file)
        {
            byte[] buffer = new byte[4096];
            // A file in the root is stored under its bare name, such as a.log, while a file in sub
            // is stored as /sub/a.log.
            ZipEntry entry = new ZipEntry(
                (relativePath.Length > 1
                    ? relativePath
                    : string.Empty)
                + Path.GetFileName(file))
            {
                DateTime = DateTime.Now
            };

            zStream.PutNextEntry(entry);

            using FileStream fs = File.OpenRead(file);
            int bytesRead;
            do
            {
                // The file is copied in 4096-byte chunks until Read returns 0, which ends the
                // loop.
                bytesRead = fs.Read(buffer, 0, buffer.Length);
                zStream.Write(buffer, 0, bytesRead);
            } while (bytesRead > 0);
        }

        private static string GetDailyLogFolder(string baseLogFolder)
        {
            var today = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
            var folder = Path.Combine(baseLogFolder, today);
            // The day folder is created only if it is missing, so both the job logs and the
            // service log land in the same per-day folder.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Directory.CreateDirectory(folder);
            }
            else
            {
                // On Unix the day folder is created with user and group read/write/execute only.
                Directory.CreateDirectory(folder, UnixFileMode.GroupWrite | UnixFileMode.GroupRead | UnixFileMode.GroupExecute | UnixFileMode.UserWrite | UnixFileMode.UserRead | UnixFileMode.UserExecute);
            }
            return folder;
        }

        private static ToolSettings ParseToolSettings(JsonNode? json)
        {
            if (json == null)
            {
                return DefaultLogSettings;
            }

            ToolSettings settings = new ToolSettings()
            {
                TracePath = DefaultSettings.TracePath,
                TraceLevel = ToolSettings.TraceLevels.ERROR
            };

            if (json["TracePath"] is JsonNode trace)
            {
                settings.TracePath = trace.ToString();
            }

            if (json["TraceLevel"] is JsonNode level)
            {
                // A non-integer TraceLevel keeps ERROR, while any integer is cast to the enum as
                // it is.
                if (int.TryParse(level.ToString(), out int logLevel))
                {
                    settings.TraceLevel = (ToolSettings.TraceLevels)logLevel;
                }
            }

            return settings;
        }

        private static string GetServiceLogPath(string logsFolder)
        {
            string folder = GetDailyLogFolder(logsFolder);
            // This gives names like service-yyyy-MM-dd-HH-mm-ss.log in today's folder, using the
            // process start time rather than the current time.
            string timestamp = StartupDate.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);

            return Path.Combine(folder, $"service-{timestamp}.log");
        }

        /// <summary>
        /// The pattern matches exactly four, two and two digits separated by hyphens. It does not
        /// check that the date is valid.
        /// </summary>
        [GeneratedRegex("^[0-9]{4}-[0-9]{2}-[0-9]{2}$")]
        private static partial Regex DateRegex();
    }
}
