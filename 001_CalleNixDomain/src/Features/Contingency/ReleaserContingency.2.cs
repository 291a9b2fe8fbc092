/*
 * Puts a print job into releaser contingency mode. It drops the job's session memory cache entry
 * and shows the contingency popup with the most recently used releaser printers. The chosen
 * address is stored on the job's secure-print settings and the mode flag is set. Outside Windows,
 * that address is then rewritten through the port utilities into a CUPS URI for the job's printer.
 * A blank choice throws JobProcessException from GetUserAction, so the address and mode are left
 * unset, although the cache entry has already been removed.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Models;
using Serilog;
using System.Runtime.InteropServices;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.Contingency;

public class ReleaserContingency(
    ISessionMemoryCache sessionMemoryCache,
    IRuntimeHelper runtimeHelper,
    IPortUtils portUtils,
    IReleaserContingencyCache releaserContingencyCache,
    IContingencyPopUp contingencyPopUp) : IReleaserContingency
{
    public async Task Execute(PrintJob job, CancellationToken cToken)
    {
        sessionMemoryCache.RemoveCache(job);
        var secure = job.SecurePrint;
        var action = await GetUserAction(job, cToken);
        secure.ReleaserContingencyAddress = action;
        job.SecurePrint.ReleaserContingencyMode = true;
        // Only non-Windows platforms rewrite the stored address; on Windows the raw address from
        // the popup is kept.
        if (!runtimeHelper.IsOSPlatform(OSPlatform.Windows))
        {
            var osAddress = job.SecurePrint.ReleaserContingencyAddress;
            job.SecurePrint.ReleaserContingencyAddress = portUtils.GetNewCupsUri(job.PrinterInfo, osAddress);
        }
    }

    private async Task<string> GetUserAction(PrintJob job, CancellationToken cToken)
    {
        var printers = releaserContingencyCache.GetCache().Values.ToList();
        // Sorts newest first by LastUse, so trimming the tail below keeps the most recently used
        // printers.
        printers.Sort((a, b) => b.LastUse.CompareTo(a.LastUse));
        // The list cap is the job's ContingencyPrinterCache setting, limited to 20: a setting of
        // 50 gives 20 and a setting of 5 gives 5.
        var maxPrinter = Math.Min(20, job.Settings.ContingencyPrinterCache);
        // With 30 cached printers and a cap of 20, this removes 10 entries starting at index 20.
        if (printers.Count > maxPrinter) printers.RemoveRange(maxPrinter, printers.Count - maxPrinter);
        var output = await contingencyPopUp.Show(job, GlobalizationConstants.ContingencyTitleReleaserError, printers, cToken);
        if (string.IsNullOrWhiteSpace(output.Address))
        {
            throw new JobProcessException("The printer Selected by the user in the contingency PopUp has a empty network address");
        }

        return output.Address;
    }
}
