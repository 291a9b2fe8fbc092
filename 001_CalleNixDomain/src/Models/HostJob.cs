/*
 * Builds the JSON objects sent to the host for a job. HostAccessJobInfo wraps one HostJob built
 * from a PrintJob, and HostAccessUserCredential supplies the user's logon and domain. Property
 * names are fixed in camel case by attributes, and some enums are written as their names. Object
 * name, version and job type are constant read-only values that are still serialized. Each
 * CreateFromJob reads a PrintJob and returns a new object.
 */
using System.Text.Json.Serialization;
using CalleNix.Domain.Models.ParserModels;
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

#nullable disable

[ExcludeFromCodeCoverage]
public class HostJob
{
    [JsonPropertyName("jobId")]
    public int                  JobId {get;set;}
    [JsonPropertyName("colorPages")]
    public int                  ColorPages {get;set;}
    [JsonPropertyName("monoPages")]
    public int                  MonoPages {get;set;}
    [JsonPropertyName("copies")]
    public int                  Copies {get;set;}
    [JsonPropertyName("duplex")]
    public bool                 Duplex {get;set;}
    [JsonPropertyName("quality")]
    public int                  Quality {get;set;}
    [JsonPropertyName("paperSize")]
    public int                  PaperSize {get;set;}
    [JsonPropertyName("lastPageColor")]
    public bool                 LastPageColor {get;set;}
    /// <summary>
    /// Always serialized as "print"; the property has no setter.
    /// </summary>
    [JsonPropertyName("jobType")]
    public string               JobType => "print";
    [JsonPropertyName("spoolFormat")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public LanguageType          SpoolFormat {get;set;} = LanguageType.RAW;
    /// <summary>
    /// These defaults apply only when a HostJob is built directly; CreateFromJob overwrites
    /// account, size, spool format and billing target from the job.
    /// </summary>
    [JsonPropertyName("accountId")]
    public int                  AccountId {get;set;} = 1;
    [JsonPropertyName("docTitle")]
    public string               DocTitle {get;set;} = string.Empty;
    [JsonPropertyName("jobSize")]
    public int                  JobSize {get;set;} = 512;
    [JsonPropertyName("billingTarget")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public BillingTarget        BillingTarget {get;set;} = BillingTarget.Corporate;
}

[ExcludeFromCodeCoverage]
public class HostAccessJobInfo
{
    [JsonPropertyName("objectName")]
    public string               ObjectName => "Access_JobInfo";
    [JsonPropertyName("version")]
    public string               Version => "1.0.0";
    [JsonPropertyName("jobs")]
    public List<HostJob>        Jobs {get;} = new();

    /// <summary>
    /// Maps one PrintJob into a job list with one entry. Page counts and copies are sent as
    /// separate values, not multiplied as the alert pop-up does.
    /// </summary>
    public static HostAccessJobInfo CreateFromJob(PrintJob job)
    {
        HostAccessJobInfo jobInfo = new()
        {
            Jobs = {
                new HostJob
                {
                    Copies = job.Copies,
                    ColorPages = job.ColorPages,
                    JobId = int.Parse(job.JobId),
                    DocTitle = job.JobTitle,
                    Duplex = job.Duplex,
                    JobSize = (int)job.Size,
                    MonoPages = job.MonoPages,
                    LastPageColor = job.LastPageIsColor,
                    Quality = job.Quality,
                    PaperSize = (int)job.Paper,
                    SpoolFormat = job.Language,
                    BillingTarget = job.Chargeback.BillingTarget,
                    AccountId = job.Chargeback.AccountId
                }
            }
        };
        
        return jobInfo;
    }
}

[ExcludeFromCodeCoverage]
public class HostAccessUserCredential
{
    [JsonPropertyName("objectName")]
    public string               ObjectName => "Access_UserCredential";
    [JsonPropertyName("version")]
    public string               Version => "1.0.0";
    [JsonPropertyName("domainName")]
    public string               DomainName {get;set;} = string.Empty;
    [JsonPropertyName("logon")]
    public string               Logon {get;set;} = string.Empty;

    /// <summary>
    /// Builds the credential from the job's user name and domain, adding a "Local:" prefix to the
    /// domain when the checks below apply.
    /// </summary>
    public static HostAccessUserCredential CreateFromJob(PrintJob job)
    {
        HostAccessUserCredential userCredential = new()
        {
            Logon = job.UserInfo.Name
        };

        // The host comparison ignores case. With OriginatingHost "PC01" and Domain "pc01", the
        // result is "Local:pc01"; with Domain "CORP" and a domain type that is not Local, it is
        // "CORP".
        if(job.OriginatingHost.Equals(job.UserInfo.Domain,StringComparison.InvariantCultureIgnoreCase) ||
           job.UserInfo.DomainType == DomainType.Local)
            userCredential.DomainName += "Local:";

        // Appended after the optional prefix, which is why DomainName starts out empty.
        userCredential.DomainName += job.UserInfo.Domain;

        return userCredential;
    }
}
