using CalleNix.Domain.ExternalServices.WinRegistry;
using Serilog;
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Commons.Validators
{
    public class LpdPortValidator : ILpdPortValidator
    {
        readonly IRegistryHelper registryHelper;
        readonly IRuntimeHelper runtimeHelper;
        private const string lpdKey = @"SYSTEM\CurrentControlSet\Control\Print\Monitors\LPR Port\Ports\";
        public LpdPortValidator(IRegistryHelper registryHelper, IRuntimeHelper runtimeHelper)
        {
            this.registryHelper = registryHelper;
            this.runtimeHelper = runtimeHelper;
        }

        public bool IsLpd(List<string> ports)
        {
            // An empty list is never LPD. This check also guards the ports[0] access below.
            if (ports.Count == 0) return false;
            if (!runtimeHelper.IsOSPlatform(OSPlatform.Windows))
            {
                return ValidateCupsLpd(ports);
            }
            try
            {
                // Only the first port is checked here, and names are compared ignoring case.
                return Array.Exists(registryHelper.EnumSubKeys(lpdKey), p => p.Equals(ports[0], StringComparison.InvariantCultureIgnoreCase));
            }
            catch (Exception e)
            {
                // Registry errors are logged and treated as not LPD.
                Log.Error("Error while verifying if LPD port: {0}", e);
            }
            return false;
        }

        private static bool ValidateCupsLpd(List<string> ports)
        {
            return ports.Exists(p => p.StartsWith("torrelio://lpd/", StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
