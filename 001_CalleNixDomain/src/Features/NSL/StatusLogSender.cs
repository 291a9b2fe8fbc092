/*
 * Uploads each NSL file in the status logs folder to the host one at a time and deletes a file
 * only when the host reports success. Files that fail stay on disk and are retried on the next
 * call.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Host;
using Serilog;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.NSL;

public class StatusLogSender : IStatusLogSender
{
    private readonly IFileSystem fs;
    private readonly IFile file;
    private readonly IHostHttpClient hostHttpClient;

    public StatusLogSender(IFileSystem fs, IFile file, IHostHttpClient hostHttpClient)
    {
        this.fs = fs;
        this.file = file;
        this.hostHttpClient = hostHttpClient;
    }

    public async Task SendStatusLogsToHost(CancellationToken cToken)
    {
        Log.Debug("Sending NSLs to TORRELIO Print Host");

        // Only the top level of the folder is searched, and files are sent one after another, each
        // waiting for the previous upload to finish.
        foreach (var filename in fs.GetFiles(ServiceDefaults.StatusLogsFolder, "*.NSL", SearchOption.TopDirectoryOnly))
        {
            await SendToHost(filename, cToken);
        }
    }

    private async Task SendToHost(string filename, CancellationToken cToken)
    {
        try
        {
            Log.Information("Sending {0} to TORRELIO Print Host", filename);
            // The payload is a two element array: the bare file name and the file's bytes in
            // Base64.
            var content = new string[]
            {
                Path.GetFileName(filename),
                Convert.ToBase64String(file.ReadAllBytes(filename))
            };

            var response = await hostHttpClient.UploadNSL(content, cToken);

            // A false response keeps the file for a later attempt. Any exception, including
            // cancellation from the token, is caught per file and logged, so the loop continues
            // with the next file.
            if (response)
            {
                fs.DeleteFile(filename);
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to send {0} to TORRELIO Print Host. {1}", filename, ex);
        }
    }
}
