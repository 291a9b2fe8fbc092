/*
 * Builds a ComputerMetaData record for the local machine. Network fields come straight from the
 * network helper. The OS name is either read as text from the runtime helper or, on Windows,
 * worked out from the Windows version and the server flag.
 */
using System.Runtime.InteropServices;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Computer
{
    public class ComputerMetaDataFactory : IComputerMetaDataFactory
    {
        private readonly INetworkHelper networkHelper;
        private readonly IRuntimeHelper runtimeHelper;

        public ComputerMetaDataFactory(INetworkHelper networkHelper, IRuntimeHelper runtimeHelper)
        {
            this.networkHelper = networkHelper;
            this.runtimeHelper = runtimeHelper;
        }

        /// <summary>
        /// Nothing is cached here; every call queries both helpers again.
        /// </summary>
        public ComputerMetaData Create()
        {
            var computerMetaData = new ComputerMetaData()
            {
                PrimaryUnicastAddress = networkHelper.GetPrimaryUnicastAddr(),
                MacAddress = networkHelper.GetPrimaryMacAddress(),
                NetworkAddresses = networkHelper.GetAllNetworkAddr(),
            };

            if (runtimeHelper.IsOSPlatform(OSPlatform.Windows))
            {
                computerMetaData.OSVersionName = GetWindowsVersionName();
            }
            else
            {
                computerMetaData.OSVersionName = runtimeHelper.GetOSVersionString();
            }

            return computerMetaData;
        }

        private string GetWindowsVersionName()
        {
            var version = runtimeHelper.GetWindowsVersion();

            // Under major 10 the client and server names are split by build number. For example, a
            // non-server at build 22631 is not below 22000, so it returns "Windows 11". A server
            // at build 17763 is neither at least 20348 nor below 17763, so it returns "Windows
            // 2019".
            if(version.Major == 10)
            {
                if(runtimeHelper.IsWindowsServer())
                {
                    if(version.Build >= 20348)
                        return "Windows 2022";
                    if(version.Build < 17763)
                        return "Windows 2016";
                    else
                        return "Windows 2019";
                }
                else
                {
                    if(version.Build < 22000)
                        return "Windows 10";
                    else
                        return "Windows 11";
                }
            }
            else
            {
                // The major version is not tested on this branch, so any non-10 major with minor 2
                // or 3 lands here.
                if(version.Minor == 2 || version.Minor == 3)
                {
                    if(runtimeHelper.IsWindowsServer())
                        return "Windows 2012";
                    else
                        return "Windows 8";
                }
            }
            
            // Fallback for every version not matched above, e.g. 6.1.
            return "Windows";
        }
    }
}
