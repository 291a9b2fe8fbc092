/*
 * Builds the list of CUPS queues by running ServiceDefaults.LpStat with -v and parsing each line
 * of output into a queue name and device URI. URIs using the backend scheme are kept as given. Any
 * other URI is replaced by a placeholder with the same scheme, and an unparsable one becomes null
 * while its printer stays in the list.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Models;
using Serilog;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace CalleNix.Infra.ExternalServices.CUPS;

public partial class CupsPrintersParser : ICupsPrintersParser
{
    private readonly IUnixProcessCaller unixProcessCaller;

    public CupsPrintersParser(IUnixProcessCaller unixProcessCaller)
    {
        this.unixProcessCaller = unixProcessCaller;
    }

    public List<CupsPrinterInfo> Parse()
    {
        var resultString = this.unixProcessCaller.CallProcess(ServiceDefaults.LpStat, "-v");
        //Obtem as impressoras instaladas no cups
        var printers = PrinterListRegex().Matches(resultString).Select(r => r.Groups).ToList();
        var parsedPrinters = new List<CupsPrinterInfo>();
        foreach (var printerListGroup in printers)
        {
            var printerName = printerListGroup[1].Value;
            var printerUrl = printerListGroup[2].Value;
            Log.Verbose("CupsPrintersParser found printer: {0} with URL: {1}", printerName, printerUrl);
            var printer = new CupsPrinterInfo()
            {
                PrinterName = printerName,
                DeviceUri = TryParseDeviceUri(printerUrl),
            };

            parsedPrinters.Add(printer);
        }

        return parsedPrinters;
    }

    /// <summary>
    /// The backend check is a case-insensitive prefix test on the scheme. Other URIs keep only
    /// their scheme, followed by toinstall and 10 random hex characters, so the placeholder changes
    /// on every call.
    /// </summary>
    private Uri? TryParseDeviceUri(string rawUri)
    {
        //"usb://xerox/phaser%203110%20monochrome%20(mfp)%20pcl6?serial=&interface=1&config=2&alt=0&protocol=bidi"
        try
        {
            if (!rawUri.StartsWith(ServiceDefaults.TorrelioBackendScheme, StringComparison.InvariantCultureIgnoreCase))
            {
                //Se o rawUri não começar com o esquema do backend, significa que não está configurado do Agent (possivelmente USB)
                return new Uri(rawUri.Split(':')[0] + "://toinstall" + RandomNumberGenerator.GetHexString(10));
            }

            return new Uri(rawUri);
        }
        catch (UriFormatException)
        {
            // A malformed URI is logged and gives null, rather than removing the printer from the
            // list.
            Log.Error("Printer has a invalid URI format: {0}", rawUri);
        }

        return null;
    }

    [GeneratedRegex(@" ([^ ]*) *: *(.*)$", RegexOptions.Multiline | RegexOptions.Compiled)]
    private static partial Regex PrinterListRegex();
}
