/*
 * Checks whether a printer driver is installed by listing the local machine's drivers and matching
 * the name exactly and with case. A missing driver is logged and gives false. The driverless
 * marker throws instead of returning.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using Vanara.PInvoke;
using Winspool = Vanara.PInvoke.WinSpool;

#pragma warning disable CA1416
namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinDriverValidator : IDriverValidator
    {
        public bool Exists(string driverName)
        {
            if (driverName == ServiceDefaults.Driverless)
            {
                throw new NotImplementedException("IPP printing is not supported");
            }

            bool hasDriver = Winspool.EnumPrinterDrivers<Winspool.DRIVER_INFO_2>(null, null).Any(d => d.pName == driverName);

            if (!hasDriver)
            {
                Serilog.Log.Error("Driver \"{0}\" is not installed in this machine", driverName);
                return false;
            }

            return true;
        }
    }
}
