/*
 * Uploads each status-log file in the status-logs folder to the host, one file at a time. Each
 * file is sent as a pair: its bare name and its Base64-encoded bytes. A file is deleted only after
 * the host client reports success.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Host;
using Serilog;

namespace CalleNix.Domain.Features.NSL
{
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

            // Only files directly in the folder whose names match *.NSL are picked up; subfolders
            // are ignored.
            var statusLogFiles = fs.GetFiles(ServiceDefaults.StatusLogsFolder, "*.NSL", SearchOption.TopDirectoryOnly);

            foreach (var statusLogFile in statusLogFiles)
            {
                await SendToHost(statusLogFile, cToken);
            }
        }

        private async Task SendToHost(string filename, CancellationToken cToken)
        {
            try
            {
                Log.Information("Sending {0} to TORRELIO Print Host", filename);
                var nslData = new[]
                {
                    Path.GetFileName(filename),
                    Convert.ToBase64String(file.ReadAllBytes(filename))
                };

                // A false result or an exception leaves the file in place, so it is sent again on
                // the next call. An error on one file is logged and does not stop the remaining
                // files.
                if (await hostHttpClient.UploadNSL(nslData, cToken))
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
}
