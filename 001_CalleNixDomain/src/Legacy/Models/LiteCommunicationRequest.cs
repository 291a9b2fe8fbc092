/*
 * A flat JSON request model in which every value is a string, plus a factory that fills it from a
 * PrintJob. CreateFromPrintJob renders numbers through ToString and booleans as "1"/"0", and
 * copies names and paths directly. Several source values are repeated under different JSON names.
 * Fields the factory never sets, such as DomainList, QuotasBalance, the billing display flags and
 * Message1–Message5, keep their empty-string defaults.
 */
using CalleNix.Domain.Models;
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Legacy.Models
{
    public class LiteCommunicationRequest
    {
        /// <summary>
        /// JSON names mix PascalCase, camelCase and snake_case. "DomainName" and "domain_name" are
        /// separate properties, and both are filled with the user's domain by the factory.
        /// </summary>
        [JsonPropertyName("DefaultDomain")]
        public string DefaultDomain { get; set; } = string.Empty;

        [JsonPropertyName("DomainList")]
        public string DomainList { get; set; } = string.Empty;

        [JsonPropertyName("DomainName")]
        public string DomainName { get; set; } = string.Empty;

        [JsonPropertyName("DuplexDiscount")]
        public string DuplexDiscount { get; set; } = string.Empty;

        [JsonPropertyName("DuplexMonoDiscount")]
        public string DuplexMonoDiscount { get; set; } = string.Empty;

        [JsonPropertyName("JobAllowance")]
        public string JobAllowance { get; set; } = string.Empty;

        [JsonPropertyName("LoginError")]
        public string LoginError { get; set; } = string.Empty;

        [JsonPropertyName("MonoDiscount")]
        public string MonoDiscount { get; set; } = string.Empty;

        [JsonPropertyName("PathInstall")]
        public string PathInstall { get; set; } = string.Empty;

        /// <summary>
        /// Filled from a TimeSpan's TotalMilliseconds: 30 seconds becomes "30000". A fractional
        /// value is a double formatted with the current culture, so its decimal separator depends
        /// on that culture.
        /// </summary>
        [JsonPropertyName("PopupExpiration")]
        public string PopupExpiration { get; set; } = string.Empty;

        [JsonPropertyName("Quotas")]
        public string Quotas { get; set; } = string.Empty;

        [JsonPropertyName("QuotasBalance")]
        public string QuotasBalance { get; set; } = string.Empty;

        [JsonPropertyName("QuotasType")]
        public string QuotasType { get; set; } = string.Empty;

        [JsonPropertyName("UserName")]
        public string UserName { get; set; } = string.Empty;

        [JsonPropertyName("allowChangeJobTitle")]
        public string AllowChangeJobTitle { get; set; } = string.Empty;

        [JsonPropertyName("convertMonoBehavior")]
        public string ConvertMonoBehavior { get; set; } = string.Empty;

        [JsonPropertyName("convertDuplexBehavior")]
        public string ConvertDuplexBehavior { get; set; } = string.Empty;

        [JsonPropertyName("cost_print")]
        public string CostPrint { get; set; } = string.Empty;

        [JsonPropertyName("decimalPlaces")]
        public string DecimalPlaces { get; set; } = string.Empty;

        [JsonPropertyName("dll")]
        public string Dll { get; set; } = string.Empty;

        [JsonPropertyName("doc_name")]
        public string DocName { get; set; } = string.Empty;

        [JsonPropertyName("original_doc_name")]
        public string OriginalDocName { get; set; } = string.Empty;

        /// <summary>
        /// Same source as DomainName and RealDomain; the three differ only in JSON name.
        /// </summary>
        [JsonPropertyName("domain_name")]
        public string Domain_Name { get; set; } = string.Empty;

        [JsonPropertyName("duplex")]
        public string Duplex { get; set; } = string.Empty;

        [JsonPropertyName("function")]
        public string Function { get; set; } = string.Empty;

        [JsonPropertyName("getusername")]
        public string GetUsername { get; set; } = string.Empty;

        [JsonPropertyName("isThisPrintServer")]
        public string IsThisPrintServer { get; set; } = string.Empty;

        [JsonPropertyName("isThisStation")]
        public string IsThisStation { get; set; } = string.Empty;

        [JsonPropertyName("jobColor")]
        public string JobColor { get; set; } = string.Empty;

        [JsonPropertyName("jobCopies")]
        public string JobCopies { get; set; } = string.Empty;

        [JsonPropertyName("jobDuplex")]
        public string JobDuplex { get; set; } = string.Empty;

        [JsonPropertyName("jobQuality")]
        public string JobQuality { get; set; } = string.Empty;

        /// <summary>
        /// "waiting" only when CancellationId is non-zero and the cancellation is not legacy. For
        /// example, CancellationId 5 with IsLegacyCancellation false gives "waiting", while
        /// CancellationId 0 always gives empty.
        /// </summary>
        [JsonPropertyName("jobStatus")]
        public string JobStatus { get; set; } = string.Empty;

        [JsonPropertyName("jobid")]
        public string JobId { get; set; } = string.Empty;

        [JsonPropertyName("machineName")]
        public string MachineName { get; set; } = string.Empty;

        [JsonPropertyName("onServerSide")]
        public string OnServerSide { get; set; } = string.Empty;

        [JsonPropertyName("orientation")]
        public string Orientation { get; set; } = string.Empty;

        [JsonPropertyName("pages_color")]
        public string PagesColor { get; set; } = string.Empty;

        [JsonPropertyName("pages_mono")]
        public string PagesMono { get; set; } = string.Empty;

        [JsonPropertyName("paper")]
        public string Paper { get; set; } = string.Empty;

        /// <summary>
        /// The factory takes the first printer port, or empty when the port list has none.
        /// </summary>
        [JsonPropertyName("portName")]
        public string PortName { get; set; } = string.Empty;

        [JsonPropertyName("printer_driver")]
        public string PrinterDriver { get; set; } = string.Empty;

        [JsonPropertyName("printer_name")]
        public string PrinterName { get; set; } = string.Empty;

        [JsonPropertyName("real_domain")]
        public string RealDomain { get; set; } = string.Empty;

        [JsonPropertyName("real_user")]
        public string RealUser { get; set; } = string.Empty;

        [JsonPropertyName("securePrint")]
        public string SecurePrint { get; set; } = string.Empty;

        [JsonPropertyName("showMFDCosts")]
        public string ShowMFDCosts { get; set; } = string.Empty;

        [JsonPropertyName("splSize")]
        public string SplSize { get; set; } = string.Empty;

        [JsonPropertyName("spoolDir")]
        public string SpoolDir { get; set; } = string.Empty;

        /// <summary>
        /// UserName, RealUser, User_Name and WindowsUser all receive printJob.UserName.
        /// </summary>
        [JsonPropertyName("user_name")]
        public string User_Name { get; set; } = string.Empty;

        [JsonPropertyName("windowsUser")]
        public string WindowsUser { get; set; } = string.Empty;

        [JsonPropertyName("ErrorMessage")]
        public string ErrorMessage { get; set; } = string.Empty;

        [JsonPropertyName("ProjectList")]
        public string ProjectList { get; set; } = string.Empty;

        [JsonPropertyName("corporateDisplay")]
        public string CorporateDisplay { get; set; } = string.Empty;

        [JsonPropertyName("billingTargetDisplay")]
        public string BillingTargetDisplay { get; set; } = string.Empty;

        [JsonPropertyName("accountDisplay")]
        public string AccountDisplay { get; set; } = string.Empty;

        [JsonPropertyName("allowedEmptyAccount")]
        public string AllowedEmptyAccount { get; set; } = string.Empty;

        [JsonPropertyName("billingPrivateEnable")]
        public string BillingPrivateEnable { get; set; } = string.Empty;

        [JsonPropertyName("billingAccountEnable")]
        public string BillingAccountEnable { get; set; } = string.Empty;

        /// <summary>
        /// Message fields and their count are not set by the factory and stay empty unless assigned
        /// elsewhere.
        /// </summary>
        [JsonPropertyName("TotalMessages")]
        public string TotalMessages { get; set; } = string.Empty;

        [JsonPropertyName("Message1")]
        public string Message1 { get; set; } = string.Empty;

        [JsonPropertyName("Message2")]
        public string Message2 { get; set; } = string.Empty;

        [JsonPropertyName("Message3")]
        public string Message3 { get; set; } = string.Empty;

        [JsonPropertyName("Message4")]
        public string Message4 { get; set; } = string.Empty;

        [JsonPropertyName("Message5")]
        public string Message5 { get; set; } = string.Empty;

        /// <summary>
        /// Only a null printJob is checked. Settings, UserInfo, Quotas, Policies, PrinterInfo and
        /// its Ports list are dereferenced directly, so each must be non-null or a
        /// NullReferenceException follows.
        /// </summary>
        public static LiteCommunicationRequest CreateFromPrintJob(PrintJob printJob)
        {
            if (printJob == null)
            {
                throw new ArgumentNullException(nameof(printJob));
            }

            // Plain == is an ordinal, case-sensitive comparison, so "HOST1" and "host1" count as
            // different machines.
            bool isPrintServer = printJob.OriginatingHost == Environment.MachineName;

            return new LiteCommunicationRequest()
            {
                DefaultDomain = printJob.Settings.ForceDomain,
                DomainName = printJob.UserInfo.Domain,
                DuplexDiscount = printJob.Quotas.DuplexDiscount.ToString(),
                DuplexMonoDiscount = printJob.Quotas.DuplexMonoDiscount.ToString(),
                MonoDiscount = printJob.Quotas.MonoDiscount.ToString(),
                QuotasType = printJob.Quotas.QuotaType.ToString(),
                CostPrint = printJob.Quotas.JobCost.ToString(),
                DecimalPlaces = printJob.Policies.DecimalPlaces.ToString(),
                PopupExpiration = printJob.Settings.PopUpExpiration.TotalMilliseconds.ToString(),
                UserName = printJob.UserName,
                AllowChangeJobTitle = printJob.Settings.AllowJobTitleChange ? "1" : "0",
                DocName = printJob.JobTitle,
                Domain_Name = printJob.UserInfo.Domain,
                Duplex = printJob.Duplex ? "1" : "0",
                GetUsername = $"{printJob.UserInfo.Domain}\\{printJob.UserInfo.Name}",
                IsThisPrintServer = !isPrintServer ? "1" : "0",
                IsThisStation = isPrintServer ? "1" : "0",
                JobCopies = printJob.Copies.ToString(),
                JobDuplex = printJob.Duplex ? "1" : "0",
                JobQuality = printJob.Quality.ToString(),
                JobStatus = (printJob.Policies.CancellationId != 0 && !printJob.IsLegacyCancellation) ? "waiting" : string.Empty,
                JobId = printJob.JobId,
                MachineName = printJob.OriginatingHost,
                OriginalDocName = printJob.JobTitle,
                PagesColor = printJob.ColorPages.ToString(),
                PagesMono = printJob.MonoPages.ToString(),
                Paper = printJob.Paper.ToString(),
                PortName = printJob.PrinterInfo.Ports.FirstOrDefault() ?? string.Empty,
                PrinterDriver = printJob.PrinterInfo.Driver,
                PrinterName = printJob.PrinterName,
                RealDomain = printJob.UserInfo.Domain,
                RealUser = printJob.UserName,
                SplSize = printJob.Size.ToString(),
                SpoolDir = printJob.PrinterInfo.SpoolDir,
                User_Name = printJob.UserName,
                WindowsUser = printJob.UserName,
            };
        }
    }

}
