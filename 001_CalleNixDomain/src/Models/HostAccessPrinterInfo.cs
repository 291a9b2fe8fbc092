using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Models;

#nullable disable

/// <summary>
/// The printer a job goes to, in the shape the accounting server's access methods take beside
/// Access_UserCredential and Access_JobInfo.
/// </summary>
[ExcludeFromCodeCoverage]
public class HostAccessPrinterInfo
{
    [JsonPropertyName("objectName")]
    public string               ObjectName => "Access_PrinterInfo";
    [JsonPropertyName("version")]
    public string               Version => "1.0.0";
    [JsonPropertyName("printerId")]
    public string               PrinterId {get;set;} = string.Empty;
    [JsonPropertyName("printerName")]
    public string               PrinterName {get;set;} = string.Empty;
    [JsonPropertyName("networkAddress")]
    public string               NetworkAddress {get;set;} = string.Empty;

    public static HostAccessPrinterInfo CreateFromJob(PrintJob job) => new()
    {
        PrinterId = job.PrinterInfo.Id,
        PrinterName = job.PrinterInfo.PrinterName,
        NetworkAddress = job.PrinterInfo.NetworkAddress
    };
}
