/*
 * Builds the request that registers a job for local secure print, and holds the releaser's reply.
 * Create copies page counts, user, printer and billing data from a parsed PrintJob. It also adds
 * the station's address and name from the computer metadata, and decides whether mono and duplex
 * conversion may be offered. LocalSecurePrintOutput carries back the release document ID, expiry,
 * user and result.
 */
using System.Text.Json.Serialization;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Models.ReleaserModels;

public class LocalSecurePrintInput
{
    /// <summary>
    /// Getter-only with an initializer, so every instance reports 1.0 and a JSON body cannot change
    /// it.
    /// </summary>
    public string Version { get; } = "1.0";

    public string Title { get; set; } = string.Empty;

    public int MonoPages { get; set; }

    public int ColorPages { get; set; }

    public string UserName { get; set; } = string.Empty;

    public string DomainName { get; set; } = string.Empty;

    public string PortName { get; set; } = string.Empty;

    public string DriverName { get; set; } = string.Empty;

    public string StrongName { get; set; } = string.Empty;

    public int Paper { get; set; }

    public int Quality { get; set; }

    public int Copies { get; set; }

    public string StationAddress { get; set; } = string.Empty;

    /// <summary>
    /// Sent as TagetBilling with the enum name as text. Create copies it from the job's chargeback.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [JsonPropertyName("TagetBilling")]
    public BillingTarget TargetBilling { get; set; } = BillingTarget.Corporate;

    public int TargetAccountID { get; set; }

    public string QueueName { get; set; } = string.Empty;

    public string MFDAddress { get; set; } = string.Empty;

    public int JobID { get; set; }

    public int JalvaTecID { get; set; }

    public bool ConvertMonoAllow { get; set; }

    public bool ConvertDuplexAllow { get; set; }

    public bool LastPageColor { get; set; }

    public bool Duplex { get; set; }

    public long Size { get; set; }

    public string MacAddress { get; set; } = string.Empty;

    public string SerialNumber { get; set; } = string.Empty;

    public string StationName { get; set; } = string.Empty;

    /// <summary>
    /// Create a new instance of <see cref="LocalSecurePrintInput"/>
    /// </summary>
    /// <param name="job">Job object from server</param>
    /// <param name="strongName">Name Special Value</param>
    /// <param name="computerMetadata">Computer metadata</param>
    /// <returns>Valid <see cref="LocalSecurePrintInput"/></returns>
    /// <exception cref="JobProcessException">Triggers job process exception if printer does not have network port for local principals</exception>
    public static LocalSecurePrintInput Create(PrintJob job, string strongName, ComputerMetaData computerMetadata)
    {
        // Printers without a network port are rejected before any field is copied. Callers get a
        // JobProcessException rather than a partly built input.
        if (!job.PrinterInfo.HasNetworkPort)
        {
            throw new JobProcessException("Local secure print does not support local printers");
        }
        
        // int.Parse throws if LocalRetentionId or PrinterInfo.Id is not a whole number, and
        // PortName takes only the first entry of Ports. ConvertDuplexAllow needs more than one
        // page, a simplex job and a language that supports conversion: 3 simplex pages gives true,
        // 1 page gives false. ConvertMonoAllow needs at least one colour page plus the same
        // language support.
        return new LocalSecurePrintInput
        {
            ColorPages = job.ColorPages,
            MonoPages = job.MonoPages,
            Copies = job.Copies,
            DomainName = job.UserInfo.Domain,
            TargetAccountID = job.Chargeback.AccountId,
            Size = job.Size,
            SerialNumber = job.PrinterInfo.SerialNumber,
            QueueName = job.PrinterInfo.PrinterName,
            DriverName = job.PrinterInfo.Driver,
            JobID = int.Parse(job.SecurePrint.LocalRetentionId),
            LastPageColor = job.LastPageIsColor,
            MacAddress = job.PrinterInfo.MacAddress,
            Duplex = job.Duplex,
            JalvaTecID = int.Parse(job.PrinterInfo.Id),
            Paper = (int)job.Paper,
            PortName = job.PrinterInfo.Ports[0],
            StrongName = strongName,
            TargetBilling = job.Chargeback.BillingTarget,
            Quality = job.Quality,
            Title = job.JobTitle,
            UserName = job.UserInfo.Name,
            StationAddress = computerMetadata.PrimaryUnicastAddress,
            StationName = computerMetadata.MachineName,
            MFDAddress = job.PrinterInfo.NetworkAddress,
            ConvertDuplexAllow = job.TotalPages > 1 && !job.Duplex && job.Language.IsConversionSupported(),
            ConvertMonoAllow = job.ColorPages > 0 && job.Language.IsConversionSupported()
        };
    }
}

/// <summary>
/// Reply to a local secure print request. Result has no string converter here, so by default it is
/// read and written as a number.
/// </summary>
public class LocalSecurePrintOutput
{
    public string Version { get; set; } = string.Empty;
    public int Expire { get; set; }
    public int ReleaserDocumentID { get; set; }
    public ReleaserRequestResult Result { get; set; }
    public string DomainName { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string ErrorDescription { get; set; } = string.Empty;
}
