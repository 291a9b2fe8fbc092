/*
 * Uploads pending print log files to the host. It sends those in this agent's print log folder
 * first and then, on Windows only, those in a releaser work folder read from the registry. Each
 * file goes up as its name plus its Base64 content. After a successful upload the file is moved to
 * a backup folder or deleted, depending on the NPLBackup setting. A rejected or failed upload
 * leaves the file in place for a later run.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Domain.Features.NPL;

public class PrintLogSender(IHostHttpClient hostHttpClient,
    IFileSystem fs,
    IFile file,
    IRegistryHelper registryHelper,
    IRuntimeHelper runtimeHelper,
    IOptionsMonitor<AgentSettings> settings) : IPrintLogSender
{
    /// <summary>
    /// Sends all NPL files to the print host
    /// </summary>
    public async Task SendPrintLogsToHost(CancellationToken cToken)
    {
        await SendAgentNPLToHost(cToken);

        if (runtimeHelper.IsOSPlatform(OSPlatform.Windows))
            await SendReleaserNPLToHost(cToken);
    }

    private async Task SendAgentNPLToHost(CancellationToken cToken)
    {
        Log.Debug("Sending Agent NPLs to TORRELIO Print Host");

        var nplFiles = fs.GetFiles(ServiceDefaults.PrintLogsFolder, "*.NPL", SearchOption.TopDirectoryOnly);
        foreach (var filename in nplFiles)
        {
            await SendToHost(filename, cToken);
        }
    }

    private async Task SendReleaserNPLToHost(CancellationToken cToken)
    {
        Log.Debug("Sending Releaser NPLs to TORRELIO Print Host");

        var keyValue = registryHelper.GetValue(ServiceDefaults.WindowsRegAgentKey, "Workfolder", null);
        // A missing registry value or a folder that does not exist skips the releaser files
        // without an error.
        if (keyValue == null || !fs.DirectoryExists(keyValue.ToString()))
        {
            Log.Debug("Releaser NPLs directory not found");
            return;
        }

        var nplFiles = fs.GetFiles(keyValue.ToString(), "*.NPL", SearchOption.TopDirectoryOnly);
        foreach (var filename in nplFiles)
        {
            await SendToHost(filename, cToken);
        }
    }

    private async Task SendToHost(string filename, CancellationToken cToken)
    {
        try
        {
            Log.Information("Sending {0} to TORRELIO Print Host", filename);
            // Two-element payload: the bare file name, then the whole file as Base64.
            string[] contentToSend = [Path.GetFileName(filename), Convert.ToBase64String(file.ReadAllBytes(filename))];
            var returnValue = await hostHttpClient.UploadNPL(contentToSend, cToken);
            // A false result leaves the file where it is, so the next GetFiles pass picks it up
            // again.
            if (returnValue)
            {
                if (settings.CurrentValue.NPLBackup)
                {
                    var destinationFileName = Path.Combine(ServiceDefaults.NPLBackupFolder, Path.GetFileName(filename));
                    fs.Move(filename, destinationFileName);
                }
                else
                {
                    fs.DeleteFile(filename);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are caught per file, so one failed upload does not stop the remaining files.
            Log.Error("Failed to send {0} to TORRELIO Print Host. {1}", filename, ex);
        }
    }
}
