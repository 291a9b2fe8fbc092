/*
 * Switches a secure-print job into releaser contingency mode. It clears the job's session cache,
 * asks the user through a popup to pick one of the recently used contingency printers, and stores
 * that printer's address on the job. The offered list is the cache sorted newest first and cut to
 * the job setting, with 20 as the upper limit. Outside Windows, the chosen address is turned into
 * a CUPS URI for the job's printer through portUtils. An empty address from the popup ends in a
 * JobProcessException.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Models;
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Features.Contingency;

public class ReleaserContingency : IReleaserContingency
{
    private readonly ISessionMemoryCache sessionMemoryCache;        
    private readonly IRuntimeHelper runtimeHelper;    
    private readonly IPortUtils portUtils;
    private readonly IReleaserContingencyCache releaserContingencyCache;
    private readonly IContingencyPopUp contingencyPopUp;

    public ReleaserContingency(ISessionMemoryCache sessionMemoryCache, IRuntimeHelper runtimeHelper, IPortUtils portUtils, IReleaserContingencyCache releaserContingencyCache, IContingencyPopUp contingencyPopUp)
    {
        this.sessionMemoryCache = sessionMemoryCache;
        this.runtimeHelper = runtimeHelper;
        this.portUtils = portUtils;
        this.releaserContingencyCache = releaserContingencyCache;
        this.contingencyPopUp = contingencyPopUp;
    }
  
    public async Task Execute(PrintJob job, CancellationToken cToken)
    {     
        sessionMemoryCache.RemoveCache(job, null);
        var securePrint = job.SecurePrint;
                        
        // Popup to ask for contingency        
        var selectedPrinter = await GetUserAction(job, cToken);
        securePrint.ReleaserContingencyAddress = selectedPrinter;
        job.SecurePrint.ReleaserContingencyMode = true;            

        if (!runtimeHelper.IsOSPlatform(OSPlatform.Windows))
        {
            string contingencyCandidate = job.SecurePrint.ReleaserContingencyAddress;
            // The raw address is passed to GetNewCupsUri with the printer info and replaced by the
            // result.
            job.SecurePrint.ReleaserContingencyAddress = portUtils.GetNewCupsUri(job.PrinterInfo, contingencyCandidate);
        }       
    }

    private async Task<string> GetUserAction(PrintJob job, CancellationToken cToken)
    {
        var caches = releaserContingencyCache.GetCache().Values.ToList();
        // Descending LastUse order puts the most recently used printer first.
        caches.Sort((PrinterContingencyInfo a, PrinterContingencyInfo b) =>
        {
            return b.LastUse.CompareTo(a.LastUse);
        });

        // Limits the caches shown according to the setting
        int maxCaches = Math.Min(20, job.Settings.ContingencyPrinterCache);
        
        if (caches.Count > maxCaches)
        {
            caches.RemoveRange(maxCaches, caches.Count - maxCaches);       
        }

        const string title = "@@ContingencyTitle";
        
        var result = await contingencyPopUp.Show(job, title, caches, cToken);

        if (string.IsNullOrWhiteSpace(result.Address))
        {
            throw new JobProcessException("The printer Selected by the user in the contingency PopUp has a empty network address");
        }

        return result.Address;
    }
   
}
