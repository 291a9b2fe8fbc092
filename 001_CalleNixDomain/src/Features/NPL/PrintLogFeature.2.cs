/*
 * Runs one print-log cycle. It reads pending billing files and writes a log for this machine's
 * local jobs. When a public address is set, it builds logs for virtual-queue jobs. It then sends
 * pending logs to the host and deletes the billing files it read. A static semaphore lets only one
 * cycle run at a time across all instances, and a call that arrives during a cycle returns at once
 * instead of waiting.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Domain.Features.NPL;

public class PrintLogFeature(IPrintLogFactory printLogFactory, 
    IPrintLogSender printLogSender,
    IFileSystem fs,
    IDailyNplFeature dailyNplFeature,
    IBillingLister billingLister,
    IComputerMetaDataFactory computerMetaDataFactory,
    IStrongNameCreator strongNameCreator,
    IPrintersCache printersCache,
    IVirtualQueuesPrintLogsFeature virtualQueuesPrintLogsFeature,
    IOptionsMonitor<AboutSettings> aboutSettings,
    IOptionsMonitor<AgentSettings> agentSettings) : IPrintLogFeature
{
    private static readonly SemaphoreSlim semaphore = new(1, 1);

    public async Task ExecuteFeature(CancellationToken cToken)
    {
        // A zero timeout tests the semaphore without waiting; nothing was acquired when this
        // fails, so returning here skips the Release in finally.
        if (!await semaphore.WaitAsync(0, cToken))
        {
            return;
        }

        List<string> fileNames = null;
        try
        {
            Log.Debug("Performing PrintLog feature");
            var allBillings = billingLister.GetBillings(ServiceDefaults.BillingFolder, out fileNames);
            CreateThisMachinePrintLog(allBillings);
            if (agentSettings.CurrentValue.PublicAddress != null)
            {
                //NPL for every print with virtual queues in it's path (if there is a publicAddress)
                await virtualQueuesPrintLogsFeature.CreateVirtualQueuesPrintLogs(allBillings, cToken);
            }
            await printLogSender.SendPrintLogsToHost(cToken);
        }
        finally
        {
            // Billing files are deleted whether the later steps succeed or throw; they are kept
            // only when fileNames was never set.
            if (fileNames != null)
            {
                DeleteOldBillings(fileNames);
            }
            semaphore.Release();
        }
    }

    private void CreateThisMachinePrintLog(List<Models.PrintJob> billings)
    {
        var computerMetaData = computerMetaDataFactory.Create();
        var metaData = new Models.ComputerMetaDataLog
        {
            ComputerName = computerMetaData.MachineName,
            NetworkAddresses = computerMetaData.NetworkAddresses,
            OperationalSystem = computerMetaData.OSVersionName,
            StrongName = strongNameCreator.Create()
        };

        //Remove all virtual queue jobs
        var localBillings = billings.FindAll(p => p.IsVirtualQueueJob == false);
        // Copied into a new list below, so printers that PrintLogFactory appends from jobs never
        // reach the cache's collection.
        var printers = printersCache.GetAllCacheById().Values;

        // CreatePrintLog returns true whenever a log was written, including an ordinary one with
        // jobs, so any written log restarts the 24-hour daily timer.
        if (printLogFactory.CreatePrintLog(localBillings,
                new List<Models.PrinterInfo>(printers),
                metaData,
                aboutSettings.CurrentValue.Version,
                dailyNplFeature.ShouldGenerateDailyNpl()))
        {
            dailyNplFeature.SaveLastNplDate();
        }
    }

    private void DeleteOldBillings(List<string> fileNames)
    {
        foreach (var fileName in fileNames)
        {
            //Cleaning up the folder
            try
            {
                fs.DeleteFile(fileName);
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Error deleting billing {0}", fileName);
            }
        }
    }
}
