using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons;

public interface IDomainUtils
{
    void FillDomainInfo(PrintJob job);
}

/// <summary>
///     Since we can't know the actual domain of the computer that sends the job, we must identify what domain's Job belongs
///     to.
/// </summary>
public class DomainUtils : IDomainUtils
{
    private readonly IRuntimeHelper runtimeHelper;
    private readonly IActiveDirectoryAdapter activeDirectoryAdapter;

    public DomainUtils(IRuntimeHelper runtimeHelper, IActiveDirectoryAdapter activeDirectoryAdapter)
    {
        this.runtimeHelper = runtimeHelper;
        this.activeDirectoryAdapter = activeDirectoryAdapter;
    }

    /// <summary>
    ///     Fill in the UserInfo property of the Job with the domain of the user who sent the job.
    /// </summary>
    /// <param name="job"></param>
    public void FillDomainInfo(PrintJob job)
    {
        // The checks run in order: a job with no popup user is handled first, then a local
        // account, and anything else is treated as a network domain.
        JobContext.Logger.Debug("Getting the domain of this job's owner");
        // If no user has been found, the domain is equals to the print server domain
        // This case can happen when the popup is turn off (must be in debug mode)
        if (job.PopupUser == null)
        {
            // For virtual queue jobs the station has already set UserInfo.Domain, so only the type
            // is set here.
            if (job.IsVirtualQueueJob)
            {
                JobContext.Logger.Debug("The domain has already been informed by the User Station: {0}",
                    job.UserInfo.Domain);
                JobContext.Logger.Debug(
                    "The domain will be marked as a network AD domain. This happens because the owner of this job has no PopUp");

                job.UserInfo.DomainType = DomainType.Network;
                return;
            }

            JobContext.Logger.Debug("Since there is no PopUp the domain will be equals to the print server's domain");
            var serverDomain = activeDirectoryAdapter.GetComputerDomain();
            // The server's AD domain is used only on Windows and only when it is non-empty.
            // Otherwise the domain falls back to this machine's name and is marked as local.
            if (runtimeHelper.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows) &&
                !string.IsNullOrEmpty(serverDomain))
            {
                job.UserInfo.Domain = serverDomain;
                job.UserInfo.DomainType = DomainType.Network;
                return;
            }

            job.UserInfo.Domain = Environment.MachineName;
            job.UserInfo.DomainType = DomainType.Local;
            return;
        }

        // If in the other hand the user is a local account, the domain will be equals to the user station computer name
        if (string.IsNullOrEmpty(job.PopupUser.DomainName) ||
            job.PopupUser.DomainName.Equals("WORKGROUP", StringComparison.InvariantCultureIgnoreCase) ||
            job.PopupUser.DomainName.Equals(job.PopupUser.MachineName, StringComparison.InvariantCultureIgnoreCase))
        {
            // An empty domain, WORKGROUP, or a domain equal to the machine name means a local
            // account. The station's machine name then serves as the domain, so accounts with the
            // same name on different PCs stay apart.
            job.UserInfo.DomainType = DomainType.Local;
            job.UserInfo.Domain = job.PopupUser.MachineName;
            JobContext.Logger.Debug("Domain has been found using the PopUp: {0}. This is a local domain",
                job.UserInfo.Domain);
            return;
        }

        job.UserInfo.DomainType = DomainType.Network;
        job.UserInfo.Domain = job.PopupUser.DomainName;
        JobContext.Logger.Debug("Domain has been found using the PopUp: {0}. This is a network AD domain",
            job.UserInfo.Domain);
    }
}
