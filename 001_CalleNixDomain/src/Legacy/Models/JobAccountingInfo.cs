/*
 * Holds one print job's accounting record under fixed JSON names: mostly integers used as flags or
 * enum codes, plus strings that default to empty. PrintJobLegacyInfoLoader copies a subset of
 * these fields onto a PrintJob, turning several integers into booleans or enums, and it can also
 * rewrite TargetBilling on this object. Clone returns an independent copy in which four per-run
 * fields are reset instead of copied.
 */
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Legacy.Models
{
    public class JobAccountingInfo : ICloneable
    {
        /// <summary>
        /// JSON names mix casing ("JobId", "Origin", "Duplex" against "date", "quality").
        /// System.Text.Json matches names case-sensitively by default, so each attribute must keep
        /// its exact spelling.
        /// </summary>
        [JsonPropertyName("JobId")]
        public int JobId { get; set; }

        [JsonPropertyName("QuotesTransactionId")]
        public long QuotesTransactionId { get; set; }

        [JsonPropertyName("date")]
        public string Date { get; set; } = string.Empty;

        [JsonPropertyName("time")]
        public string Time { get; set; } = string.Empty;

        /// <summary>
        /// The loader treats the job as local when this value equals MachineName (ignoring case) or
        /// starts with "Local:". For example, Domain "pc01" with MachineName "PC01" is local, and
        /// "CORP" is network.
        /// </summary>
        [JsonPropertyName("domain")]
        public string Domain { get; set; } = string.Empty;

        [JsonPropertyName("Origin")]
        public int Origin { get; set; }

        [JsonPropertyName("Type")]
        public int Type { get; set; }

        /// <summary>
        /// Only 1 means duplex to the loader, so 0, 2 or any other value is treated as simplex.
        /// </summary>
        [JsonPropertyName("Duplex")]
        public int Duplex { get; set; }

        [JsonPropertyName("quality")]
        public int Quality { get; set; }

        [JsonPropertyName("printerId")]
        public int PrinterId { get; set; }

        /// <summary>
        /// The loader casts this integer straight to PaperKind, so it must hold a valid code for
        /// that enum.
        /// </summary>
        [JsonPropertyName("paper")]
        public int Paper { get; set; }

        [JsonPropertyName("monoPages")]
        public int MonoPages { get; set; }

        [JsonPropertyName("colorPages")]
        public int ColorPages { get; set; }

        [JsonPropertyName("monoCoverage")]
        public int MonoCoverage { get; set; }

        [JsonPropertyName("colorCoverage")]
        public int ColorCoverage { get; set; }

        /// <summary>
        /// Unsigned: a negative JSON number fails deserialization instead of wrapping.
        /// </summary>
        [JsonPropertyName("fileSize")]
        public uint FileSize { get; set; }

        [JsonPropertyName("user")]
        public string User { get; set; } = string.Empty;

        [JsonPropertyName("jobName")]
        public string JobName { get; set; } = string.Empty;

        [JsonPropertyName("printerName")]
        public string PrinterName { get; set; } = string.Empty;

        [JsonPropertyName("printerDriver")]
        public string PrinterDriver { get; set; } = string.Empty;

        [JsonPropertyName("print")]
        public int Print { get; set; }

        [JsonPropertyName("printCosts")]
        public double PrintCosts { get; set; }

        [JsonPropertyName("machineName")]
        public string MachineName { get; set; } = string.Empty;

        [JsonPropertyName("auditID")]
        public string AuditID { get; set; } = string.Empty;

        [JsonPropertyName("bureauID")]
        public string BureauID { get; set; } = string.Empty;

        [JsonPropertyName("bureauCost")]
        public string BureauCost { get; set; } = string.Empty;

        [JsonPropertyName("printServerName")]
        public string PrintServerName { get; set; } = string.Empty;

        /// <summary>
        /// Becomes the AccountId of the Chargeback that the loader builds.
        /// </summary>
        [JsonPropertyName("projectId")]
        public int ProjectId { get; set; }

        [JsonPropertyName("copies")]
        public int Copies { get; set; }

        /// <summary>
        /// Together with Blocked, this decides blocking. Only Blocked == 1 with CancelID &gt; 0
        /// marks the job BlockedByPolicy and Denied, so Blocked 1 with CancelID 0 stays allowed.
        /// </summary>
        [JsonPropertyName("cancelID")]
        public int CancelID { get; set; }

        /// <summary>
        /// Only 1 marks the last page as colour in the loader.
        /// </summary>
        [JsonPropertyName("lastPageColor")]
        public int LastPageColor { get; set; }

        [JsonPropertyName("blocked")]
        public int Blocked { get; set; }

        /// <summary>
        /// Cast directly to LanguageType by the loader.
        /// </summary>
        [JsonPropertyName("fileType")]
        public int FileType { get; set; }

        [JsonPropertyName("orientation")]
        public int Orientation { get; set; }

        [JsonPropertyName("multiup")]
        public int Multiup { get; set; }

        /// <summary>
        /// If this equals BillingTarget.Counter, the loader overwrites it with Insert on this same
        /// object before using it.
        /// </summary>
        [JsonPropertyName("targetBilling")]
        public int TargetBilling { get; set; }

        [JsonPropertyName("duplexConversion")]
        public bool DuplexConversion { get; set; }

        [JsonPropertyName("monoConversion")]
        public bool MonoConversion { get; set; }

        [JsonPropertyName("domainType")]
        public int DomainType { get; set; }

        [JsonPropertyName("secureTag")]
        public bool SecureTag { get; set; }

        [JsonPropertyName("jobOutputType")]
        public int JobOutputType { get; set; }

        /// <summary>
        /// Defaults to true, so JSON that omits "auditJob" deserializes as true, not false.
        /// </summary>
        [JsonPropertyName("auditJob")]
        public bool AuditJob { get; set; } = true;

        [JsonPropertyName("releaserOutput")]
        public bool ReleaserOutput { get; set; }

        [JsonPropertyName("deleteJob")]
        public bool DeleteJob { get; set; }

        [JsonPropertyName("releaserEntryQueue")]
        public bool ReleaserEntryQueue { get; set; }

        [JsonPropertyName("securePrint")]
        public bool SecurePrint { get; set; }

        [JsonPropertyName("securePrintExpiration")]
        public int SecurePrintExpiration { get; set; }

        /// <summary>
        /// The loader sets IsLegacyCancellation to the inverse of this value. The false default
        /// therefore makes a record that lacks the field count as a legacy cancellation.
        /// </summary>
        [JsonPropertyName("continueJob")]
        public bool ContinueJob { get; set; }

        [JsonPropertyName("offlineMode")]
        public bool OfflineMode { get; set; }

        [JsonPropertyName("stampLogonID")]
        public string StampLogonID { get; set; } = string.Empty;

        [JsonPropertyName("isThisMachine")]
        public bool IsThisMachine { get; set; }

        [JsonPropertyName("printerIPAddress")]
        public string PrinterIPAddress { get; set; } = string.Empty;

        [JsonPropertyName("printerModel")]
        public string PrinterModel { get; set; } = string.Empty;

        [JsonPropertyName("printerManufacturer")]
        public string PrinterManufacturer { get; set; } = string.Empty;

        [JsonPropertyName("printerSerialNumber")]
        public string PrinterSerialNumber { get; set; } = string.Empty;

        [JsonPropertyName("printerMacAddress")]
        public string PrinterMacAddress { get; set; } = string.Empty;
        [JsonPropertyName("machineIpAddress")]
        public string MachineIpAddress { get; set; } = string.Empty;

        /// <summary>
        /// -1 is the default when absent. The loader enables toner saving only for values above 0
        /// but copies the raw value as SavingPercentage either way: 30 gives enabled/30, and -1
        /// gives disabled/-1.
        /// </summary>
        [JsonPropertyName("ecoTonerEconomy")]
        public int EcoTonerEconomy { get; set; } = -1;

        [JsonPropertyName("shouldInjectPjlUser")]
        public bool ShouldInjectPjlUser { get; set; }

        /// <summary>
        /// Copies every property except SecurePrintExpiration, ContinueJob, OfflineMode and
        /// StampLogonID, which are reset to 0, false, false and empty. A property added to the
        /// class must also be added here, or the copy gets its default. Callers receive object and
        /// must cast it.
        /// </summary>
        public object Clone()
        {
            return new JobAccountingInfo()
            {
                JobId = JobId,
                QuotesTransactionId = QuotesTransactionId,
                Date = Date,
                Time = Time,
                Domain = Domain,
                Origin = Origin,
                Type = Type,
                Duplex = Duplex,
                Quality = Quality,
                PrinterId = PrinterId,
                Paper = Paper,
                MonoPages = MonoPages,
                ColorPages = ColorPages,
                MonoCoverage = MonoCoverage,
                ColorCoverage = ColorCoverage,
                FileSize = FileSize,
                DomainType = DomainType,
                User = User,
                JobName = JobName,
                JobOutputType = JobOutputType,
                PrinterName = PrinterName,
                PrinterDriver = PrinterDriver,
                Print = Print,
                PrintCosts = PrintCosts,
                ProjectId = ProjectId,
                Copies = Copies,
                MachineName = MachineName,
                AuditID = AuditID,
                CancelID = CancelID,
                BureauID = BureauID,
                BureauCost = BureauCost,
                LastPageColor = LastPageColor,
                Blocked = Blocked,
                PrintServerName = PrintServerName,
                FileType = FileType,
                Orientation = Orientation,
                Multiup = Multiup,
                TargetBilling = TargetBilling,
                DuplexConversion = DuplexConversion,
                MonoConversion = MonoConversion,
                SecureTag = SecureTag,
                AuditJob = AuditJob,
                ReleaserOutput = ReleaserOutput,
                DeleteJob = DeleteJob,
                ReleaserEntryQueue = ReleaserEntryQueue,
                SecurePrint = SecurePrint,
                SecurePrintExpiration = 0,
                ContinueJob = false,
                OfflineMode = false,
                StampLogonID = string.Empty,
                IsThisMachine = IsThisMachine,
                PrinterIPAddress = PrinterIPAddress,
                PrinterModel = PrinterModel,
                PrinterManufacturer = PrinterManufacturer,
                PrinterSerialNumber = PrinterSerialNumber,
                PrinterMacAddress = PrinterMacAddress,
                MachineIpAddress = MachineIpAddress,
                EcoTonerEconomy = EcoTonerEconomy,
                ShouldInjectPjlUser = ShouldInjectPjlUser
            };
        }
    }
}
