/*
 * Request sent to the secure-print releaser describing a job's owner, page counts, paper, quality,
 * copies and billing target. TargetBilling serializes as the enum name through
 * JsonStringEnumConverter. CreateFromJob fills all fourteen properties from a PrintJob, so the
 * defaults below apply only to objects built directly.
 */
using System.Text.Json.Serialization;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Models.ReleaserModels
{    
    public class SecurePrintInput
    {
        public string Title { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Domain { get; set; } = string.Empty;
        public int PagesMono { get; set; }
        public int PagesColor { get; set; }
        public PaperKind PaperSize { get; set; } = PaperKind.A4;
        /// <summary>
        /// Defaults for direct construction: A4 paper, quality 300, one copy and Corporate billing.
        /// </summary>
        public int Quality { get; set; } = 300;
        public int Copies { get; set; } = 1;
        public bool LastPageColor { get; set; }
        public bool Duplex { get; set; }
        /// <summary>
        /// Evaluated when each instance is created, taking the local machine name; CreateFromJob
        /// replaces it with job.OriginatingHost.
        /// </summary>
        public string StationName { get ; set; } = Environment.MachineName;
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public BillingTarget TargetBilling { get; set; } = BillingTarget.Corporate;
        public int TargetAccountId { get; set; }
        public bool IsClientProcessed { get; set; } 

        /// <summary>
        /// Copies the job's counts, flags, paper, quality and chargeback target, and always marks
        /// the request as not client-processed.
        /// </summary>
        public static SecurePrintInput CreateFromJob(PrintJob job) =>
            new()
            {
                PagesColor = job.ColorPages,
                PagesMono = job.MonoPages,
                Copies = job.Copies,
                Title = job.JobTitle,
                Duplex = job.Duplex,
                LastPageColor = job.LastPageIsColor,
                PaperSize = job.Paper,
                Quality = job.Quality,
                StationName = job.OriginatingHost,                
                TargetAccountId = job.Chargeback.AccountId,
                TargetBilling = job.Chargeback.BillingTarget,
                Domain = job.UserInfo.Domain,
                UserName = job.UserInfo.Name,
                IsClientProcessed = false
            };
    }
}
