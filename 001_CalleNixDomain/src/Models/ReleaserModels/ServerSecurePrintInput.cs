/*
 * Request sent to a secure-print server, flattening a PrintJob into primitive values. Enums become
 * integers, and the job size is narrowed to int. The spool file path comes from GetSPLFileName.
 * All sixteen members are required, and CreateFromJob sets every one of them.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Models.ReleaserModels
{
    public class ServerSecurePrintInput
    {
        public required int Copies { get; set; }
        public required int PagesColor { get; set; }
        public required int PagesMono { get; set; }
        public required int FileSize { get; set; }
        public required int Quality { get; set; }
        public required int TargetAccountId { get; set; }        
        public required int BillingTarget { get; set; }
        public required int PaperSize { get; set; }
        public required bool Duplex { get; set; }
        public required bool LastPageColor { get; set; }
        public required string User { get; set; }
        public required string Domain { get; set; }
        public required string Title { get; set; }        
        public required string FilePath { get; set; }
        public required string PrinterName { get; set; }
        public required string OriginatingHost { get; set; }

        /// <summary>
        /// BillingTarget and PaperSize are sent as their enum integer values. FileSize is an int
        /// cast of job.Size, so a size above int.MaxValue does not keep its value.
        /// </summary>
        public static ServerSecurePrintInput CreateFromJob(PrintJob job) =>
            new()
            {
                BillingTarget = (int)job.Chargeback.BillingTarget,
                Copies = job.Copies,
                User = job.UserInfo.Name,
                Domain = job.UserInfo.Domain,
                Duplex = job.Duplex,
                FilePath = job.GetSPLFileName(),
                FileSize = (int)job.Size,
                LastPageColor = job.LastPageIsColor,
                OriginatingHost = job.OriginatingHost,
                PagesColor = job.ColorPages,
                PagesMono = job.MonoPages,
                PaperSize = (int)job.Paper,
                PrinterName = job.PrinterName,
                Quality = job.Quality,
                TargetAccountId = job.Chargeback.AccountId,
                Title = job.JobTitle
            };        
    }
}
