/*
 * Decides whether a whole printer is excluded. It runs the driver validator first, then the port
 * validator, and logs the reason for a hit. The remote-port and LPD-port allowances are passed in
 * by the caller, not read from a job.
 */
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Commons.Validators
{
    public class PrinterExceptionValidator : IPrinterExceptionValidator
    {
        private readonly IPortExceptionValidator portExceptionValidator;
        private readonly IDriverExceptionValidator driverExceptionValidator;

        public PrinterExceptionValidator(IPortExceptionValidator portExceptionValidator, IDriverExceptionValidator driverExceptionValidator)
        {
            this.portExceptionValidator = portExceptionValidator;
            this.driverExceptionValidator = driverExceptionValidator;
        }

        public bool ValidatePrinterException(PrinterInfo printerInfo, bool allowRemotePorts, bool allowLpdPorts)
        { 
            // Because the driver is checked first, a printer that fails both checks logs only the
            // driver reason.
            if (driverExceptionValidator.ValidateDriverException(printerInfo.Driver)) 
            { 
                Log.Information("Printer {0} has a blacklisted driver: {1}", printerInfo.PrinterName, printerInfo.Driver); 
                return true; 
            } 
            // Reached only when the driver passes. A true result here comes from the port rules
            // alone.
            if (portExceptionValidator.ValidatePortException(printerInfo.Ports, allowRemotePorts, allowLpdPorts))
            { 
                Log.Information("Printer {0} has a blacklisted port", printerInfo.PrinterName); 
                return true; 
            }
            return false;
        }
    }
}
