/*
 * Applies a releaser reply to a PrintJob, overwriting its policies, user, page counts, paper,
 * quality, billing and size. Conversion flags combine the boolean fields with ActionToApply
 * entries. The job title is reduced to its last segment when it carries a numeric prefix. Both
 * user-action requirements are always cleared, and the domain type is always set to Network.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Utilities.GlobalSettings;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Models.ReleaserModels;

public static class SecurePrintOutputLoader
{
    public static void LoadReleaserOutputInfo(this PrintJob job, SecurePrintOutput output)
    {
        // Either source turns a conversion on; List.Contains compares whole strings with
        // case-sensitive equality, so "converttoduplex" does not match.
        job.Policies.ConvertToDuplex = output.ConvertToDuplex || output.ActionToApply.Contains("ConvertToDuplex");
        job.Policies.ConvertToMono = output.ConvertToMono || output.ActionToApply.Contains("ConvertToMono");        
        
        if (job.Policies.ConvertToDuplex)
        {
            JobContext.Logger.Debug("Duplex conversion has been requested by TORRELIO Print Releaser");
        }

        if (job.Policies.ConvertToMono)
        {
            JobContext.Logger.Debug("Mono conversion has been requested by TORRELIO Print Releaser");
        }
        
        // Unanchored, so the pattern can match anywhere in the title. For "12345¬dept¬Report.pdf",
        // group 3 is "Report.pdf"; a title without two ¬ separators after five digits is kept
        // whole.
        var match = Regex.Match(output.JobTitle ?? string.Empty, "([0-9]{5})¬([^¬]+)¬(.*)");       
        var jobTitle = match.Success ? match.Groups[3].Value : output.JobTitle;
        // Cleared unconditionally, whatever the job carried before.
        job.Policies.MonoRequiresUserAction = false;
        job.Policies.DuplexRequiresUserAction = false;
        job.Policies.SaveTonerRuleEnabled = output.SaveTonerRuleEnabled;
        job.Policies.ApplySecurityTag = output.StampLogon;
        job.Policies.SavingPercentage = output.SavingPercentage;        
        job.LastPageIsColor = output.LastPageColor;
        job.Duplex = output.Duplex;
        job.UserInfo.Name = output.UserName;
        job.UserInfo.Domain = output.Domain;
        job.UserInfo.DomainType = DomainType.Network;
        job.OriginatingHost = output.StationName;
        job.JobTitle = jobTitle;
        job.ColorPages = output.PagesColor;
        job.MonoPages = output.PagesMono;
        job.Copies = output.Copies;
        job.Paper = output.PaperSize;
        job.Quality = output.Quality;
        job.Chargeback.BillingTarget = output.TargetBilling;
        job.Chargeback.AccountId = output.TargetAccountId;
        // Narrowing casts: values outside the uint or int range keep only their low 32 bits unless
        // overflow checking is enabled.
        job.Size = (uint)output.JobSize;
        job.Quotas.DebitId = (int)output.TransactionId;
    }    
}
