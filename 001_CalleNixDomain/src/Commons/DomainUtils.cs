using CalleNix.Domain.Models;
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Commons
{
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
        /// Without a popup user the domain comes from this machine, unless the user station has set
        /// it for a virtual queue job; with one, it comes from what the popup user reported.
        /// </summary>
        public void FillDomainInfo(PrintJob job)
        {
            if (job.PopupUser == null)
            {
                var adDomain = activeDirectoryAdapter.GetComputerDomain();   
                // For a virtual queue job the user station has set the domain, so only its type is
                // set. Otherwise the AD domain is used only on Windows and only when non-empty, and
                // the machine name is recorded as a local domain.
                if (job.IsVirtualQueueJob)
                {
                    job.UserInfo.DomainType = DomainType.Network;
                }
                else if (runtimeHelper.IsOSPlatform(OSPlatform.Windows) && !string.IsNullOrEmpty(adDomain))
                {
                    job.UserInfo.Domain = adDomain;
                    job.UserInfo.DomainType = DomainType.Network;
                }
                else
                {
                    job.UserInfo.Domain = Environment.MachineName;
                    job.UserInfo.DomainType = DomainType.Local;
                }
            }
            else
            {
                // An empty domain, WORKGROUP, or a domain equal to the machine name means a local
                // account. For example, DomainName "PC01" with MachineName "pc01" gives Local,
                // "pc01".
                if (string.IsNullOrEmpty(job.PopupUser.DomainName) || job.PopupUser.DomainName.Equals("WORKGROUP", StringComparison.InvariantCultureIgnoreCase)
                        || job.PopupUser.DomainName.Equals(job.PopupUser.MachineName, StringComparison.InvariantCultureIgnoreCase))
                {
                    job.UserInfo.DomainType = DomainType.Local;
                    job.UserInfo.Domain = job.PopupUser.MachineName;
                }
                else
                {
                    job.UserInfo.DomainType = DomainType.Network;
                    job.UserInfo.Domain = job.PopupUser.DomainName;
                }
            }
        }
    }
}
