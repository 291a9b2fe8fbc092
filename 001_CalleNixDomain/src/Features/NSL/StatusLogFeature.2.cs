/*
 * Runs one status-log cycle: build a status log from the printers, validate it and write it to
 * disk, then upload every pending status-log file to the host. Creation and upload are
 * independent. A build that throws or is invalid is only logged, and the upload still sends any
 * files left over from earlier cycles.
 */
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.NSL
{
    public class StatusLogFeature : IStatusLogFeature
    {
        private readonly IStatusLogFactory statusLogFactory;
        private readonly IStatusLogWriter statusLogWriter;
        private readonly IStatusLogSender statusLogSender;

        public StatusLogFeature(IStatusLogFactory statusLogFactory, IStatusLogWriter statusLogWriter, IStatusLogSender statusLogSender)
        {
            this.statusLogFactory = statusLogFactory;
            this.statusLogWriter = statusLogWriter;
            this.statusLogSender = statusLogSender;
        }

        public async Task ExecuteFeature(System.Collections.Generic.List<UsbPrinterData> printers, CancellationToken cToken)
        {
            Log.Debug("Performing StatusLog feature");
            // Runs synchronously before the upload, so a file written now is included in the same
            // send.
            CreateStatusLogs(printers);
            await statusLogSender.SendStatusLogsToHost(cToken);
        }

        private void CreateStatusLogs(System.Collections.Generic.List<UsbPrinterData> printers)
        {
            try
            {
                StatusLogRoot statusLog = statusLogFactory.Create(printers);
                var validation = statusLog.Validate();
                // An invalid status log is logged at debug level and nothing is written; the
                // caller gets no signal.
                if (!validation.IsValid)
                {
                    Log.Debug("Created NSL is invalid: {0}", validation.ToString());
                    return;
                }

                Log.Debug("There is a total of {0} devices in the NSL", statusLog.StatusLog.PrintersDevicesList.Count);
                statusLogWriter.Write(statusLog);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error creating NSL");
            }
        }
    }
}
