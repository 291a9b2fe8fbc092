/*
 * Runs one status log cycle: it builds the NSL from the current printers, writes it only if
 * validation passes, and then uploads every pending NSL file. Failures while building or writing
 * are logged and swallowed, so the send step still runs on every call.
 */
using CalleNix.Domain.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.NSL;

public class StatusLogFeature : IStatusLogFeature
{
    private readonly IStatusLogFactory statusLogFactory;
    private readonly IStatusLogWriter statusLogWriter;
    private readonly IStatusLogSender statusLogSender;

    public StatusLogFeature(IStatusLogFactory statusLogFactory,
        IStatusLogWriter statusLogWriter,
        IStatusLogSender statusLogSender)
    {
        this.statusLogFactory = statusLogFactory;
        this.statusLogWriter = statusLogWriter;
        this.statusLogSender = statusLogSender;
    }

    public async Task ExecuteFeature(Dictionary<string, PrinterInfo> printers, CancellationToken cToken)
    {
        Log.Debug("Performing StatusLog feature");
        // Creation is synchronous and cannot throw, so the sender always runs afterward. It also
        // picks up files left over from earlier cycles that were not accepted.
        CreateStatusLogs(printers);
        await statusLogSender.SendStatusLogsToHost(cToken);
    }

    private void CreateStatusLogs(Dictionary<string, PrinterInfo> printers)
    {
        try
        {
            var statusLog = statusLogFactory.Create(printers);
            var validationResult = statusLog.Validate();

            // An invalid log is dropped without being written, and the error list from the
            // validation result is only logged at debug level.
            if (!validationResult.IsValid)
            {
                Log.Debug("Created NSL is invalid: {0}", validationResult.ToString());
                return;
            }

            Log.Debug("There is a total of {0} devices in the NSL", statusLog.StatusLog.PrintersDevicesList.Count);

            statusLogWriter.Write(statusLog);
        }
        catch (Exception ex)
        {
            Log.Error("Error creating NSL: {0}", ex);
        }
    }
}
