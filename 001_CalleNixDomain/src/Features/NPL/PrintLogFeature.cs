/*
 * Runs one print-log cycle. It builds an NPL from pending billings, validates and writes it,
 * deletes the billing files and records the daily date, then uploads all pending NPL files. A
 * static semaphore lets only one cycle run at a time across all instances.
 */
using FluentValidation.Results;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.NPL
{
    public class PrintLogFeature : IPrintLogFeature
    {
        private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        private readonly IPrintLogWriter printLogWriter;
        private readonly IPrintLogSender printLogSender;
        private readonly IFileSystem fs;
        private readonly IDailyNplFeature dailyNplFeature;
        private readonly IPrintLogFactory printLogFactory;

        public PrintLogFeature(
            IPrintLogFactory printLogFactory,
            IPrintLogWriter printLogWriter,
            IPrintLogSender printLogSender,
            IFileSystem fs,
            IDailyNplFeature dailyNplFeature
        )
        {
            this.printLogFactory = printLogFactory;
            this.printLogWriter = printLogWriter;
            this.printLogSender = printLogSender;
            this.fs = fs;
            this.dailyNplFeature = dailyNplFeature;
        }

        public async Task ExecuteFeature(CancellationToken cToken)
        {
            // A zero timeout means an overlapping call returns at once instead of queuing behind
            // the running cycle.
            if (!await semaphore.WaitAsync(0, cToken))
            {
                return;
            }

            try
            {
                Log.Debug("Performing PrintLog feature");

                // Creation errors are caught inside, so sending still runs and uploads NPL files
                // left by earlier cycles.
                CreatePrintLog();

                await printLogSender.SendPrintLogsToHost(cToken);
            }
            finally
            {
                // Released in finally so a failed or canceled send does not block later cycles.
                semaphore.Release();
            }
        }

        private void CreatePrintLog()
        {
            try
            {
                var printLog = printLogFactory.Create(dailyNplFeature.ShouldGenerateDailyNpl());

                if (printLog == null)
                {
                    return;
                }

                var validationResult = printLog.Validate();
                // An invalid document is neither written nor followed by billing deletion, so the
                // billings stay for the next cycle.
                if (!validationResult.IsValid)
                {
                    Log.Debug("Created NPL is invalid: {0}", validationResult.ToString());
                    return;
                }

                printLogWriter.Write(printLog);

                // Runs only after Write returns; if writing throws, the billing files remain.
                DeleteOldBillings();

                // Saved after any successful write, not only on daily runs, so every written log
                // restarts the 24-hour window.
                dailyNplFeature.SaveLastNplDate();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to create PrintLog:\n {0}", ex);
            }
        }

        private void DeleteOldBillings()
        {
            var files = fs.GetFiles(ServiceDefaults.BillingFolder, "*.billing", System.IO.SearchOption.TopDirectoryOnly);

            foreach (var file in files)
            {
                fs.DeleteFile(file);
            }
        }
    }
}
