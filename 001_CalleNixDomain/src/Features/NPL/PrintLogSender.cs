/*
 * Uploads NPL files to the host, first from the agent's own folder and then, on Windows only, from
 * a folder named by a registry value. Each file is sent as its name plus Base64 content. On
 * success the file is moved to the backup folder or deleted; otherwise it stays for the next
 * attempt. Files are sent one at a time, in the order GetFiles returns them.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.Models.Settings;
using Serilog;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.NPL
{
    public class PrintLogSender : IPrintLogSender
    {
        private readonly IHostHttpClient hostHttpClient;
        private readonly IFileSystem fs;
        private readonly IFile file;
        private readonly IRegistryHelper registryHelper;
        private readonly IRuntimeHelper runtimeHelper;
        private readonly IOptionsMonitor<AgentSettings> settings;

        public PrintLogSender(
            IHostHttpClient hostHttpClient,
            IFileSystem fs,
            IFile file,
            IRegistryHelper registryHelper,
            IRuntimeHelper runtimeHelper,
            IOptionsMonitor<AgentSettings> settings
        )
        {
            this.fs = fs;
            this.file = file;
            this.hostHttpClient = hostHttpClient;
            this.registryHelper = registryHelper;
            this.runtimeHelper = runtimeHelper;
            this.settings = settings;
        }

        public async Task SendPrintLogsToHost(CancellationToken cToken)
        {
            await SendAgentNPLToHost(cToken);

            // The registry lookup is attempted only on Windows.
            if (runtimeHelper.IsOSPlatform(OSPlatform.Windows))
            {
                await SendReleaserNPLToHost(cToken);
            }
        }

        private async Task SendAgentNPLToHost(CancellationToken cToken)
        {
            Log.Debug("Sending Agent NPLs to TORRELIO Print Host");

            var files = fs.GetFiles(ServiceDefaults.PrintLogsFolder, "*.NPL", System.IO.SearchOption.TopDirectoryOnly);

            foreach (var filename in files)
            {
                await SendToHost(filename, cToken);
            }
        }

        private async Task SendReleaserNPLToHost(CancellationToken cToken)
        {
            Log.Debug("Sending Releaser NPLs to TORRELIO Print Host");

            var releaserNplPath = registryHelper.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\JalvaTec\\torrelioPrint\\AgentV6", "Workfolder", null);

            // A missing value, or a path that is not an existing directory, ends this step with a
            // Debug log and no error.
            if (releaserNplPath == null || !fs.DirectoryExists(releaserNplPath.ToString()))
            {
                Log.Debug("Releaser NPLs directory not found");
                return;
            }

            var files = fs.GetFiles(releaserNplPath.ToString(), "*.NPL", System.IO.SearchOption.TopDirectoryOnly);

            foreach (var filename in files)
            {
                await SendToHost(filename, cToken);
            }
        }

        private async Task SendToHost(string filename, CancellationToken cToken)
        {
            try
            {
                Log.Information("Sending {0} to TORRELIO Print Host", filename);

                // The payload is a two-element array: the file name without its directory, then
                // the Base64 of the raw bytes.
                var hostNPL = new string[]
                {
                    Path.GetFileName(filename),
                    Convert.ToBase64String(file.ReadAllBytes(filename)),
                };

                var hostRes = await hostHttpClient.UploadNPL(hostNPL, cToken);

                // A false result leaves the file in place, so the next cycle retries it.
                if (hostRes)
                {
                    // The backup setting is read through the options monitor for each file.
                    if (settings.CurrentValue.NPLBackup)
                    {
                        var newFileLocation = Path.Combine(ServiceDefaults.NPLBackupFolder, Path.GetFileName(filename));

                        // The backup copy keeps the same file name inside the backup folder.
                        fs.Move(filename, newFileLocation);
                    }
                    else
                    {
                        fs.DeleteFile(filename);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are caught per file, so one failing file does not stop the remaining
                // uploads.
                Log.Error("Failed to send {0} to TORRELIO Print Host. {1}", filename, e);
            }
        }
    }
}
