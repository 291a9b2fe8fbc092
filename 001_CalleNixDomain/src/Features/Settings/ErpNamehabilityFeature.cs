/*
 * Moves a user name embedded in the job title into the job's user info and keeps the rest as the
 * new title. Three patterns are tried in order: a fixed USER# prefix, configured separator tokens,
 * and a trailing user delimiter. The first match wins. On a match the domain is set to the
 * configured value and marked as network. Any exception is logged and leaves the job's domain
 * unchanged.
 */
using System;
using System.Text.RegularExpressions;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings; 

public partial class ErpNamehabilityFeature : IErpNamehabilityFeature {    
    /// <summary>
    /// Compiled from the generated pattern; matching is case-insensitive.
    /// </summary>
    private readonly Regex userRx = ErpRegex();

    public void ExecuteFeature(PrintJob job) {
        if (!job.Settings.ErpNamehabilityEnabled) {
            return;
        }
        
        JobContext.Logger.Information("ErpNamehability is enabled in the Portal360");
        try {
            // Short-circuit evaluation stops at the first pattern that matches, so the later
            // patterns never see a title that an earlier one already rewrote.
            if (FindUserInTitle(job) || FindUserInTitleUsingToken(job) || FindUserInTitleUsingDelimiter(job)) {
                JobContext.Logger.Information("Job title and username have been change by the ErpNamehability feature. Domain will be changed to {0}", job.Settings.ErpNameabilityDomain);
                job.UserInfo.Domain = job.Settings.ErpNameabilityDomain;
                job.UserInfo.DomainType = DomainType.Network;
            }
        } catch (Exception e) {
            JobContext.Logger.Error("Error in the ErpNamehability feature: {0}", e);
        }
    }

    private bool FindUserInTitle(PrintJob job) {
        JobContext.Logger.Debug("ErpNamehability is enabled with pattern: USER#user#title");
        JobContext.Logger.Debug("Remark: the uppercase USER# is a token and not the username");
        // The match is not anchored. A title "USER#alice#Report" gives name "alice" and title
        // "Report", and text before "USER#" is dropped.
        var m = userRx.Match(job.JobTitle);
        if (m.Success) {
            job.UserInfo.Name = m.Groups[1].ToString();
            job.JobTitle = m.Groups[2].ToString();            
            return true;
        }

        return false;
    }

    private static bool FindUserInTitleUsingToken(PrintJob job) {
        // Tokens are tried in list order and blank tokens are skipped. With token "|", the title
        // "alice|Report" gives name "alice" and title "Report".
        foreach (var token in job.Settings.ErpUserTokens) {
            if (!string.IsNullOrWhiteSpace(token)) {
                JobContext.Logger.Debug("ErpNamehability is enabled with pattern: user{0}title", token);
                var escapedTag = Regex.Escape(token);
                var rx = new Regex(
                    $"([^{escapedTag}]+){escapedTag}" + "{1}(.*)",
                    RegexOptions.IgnoreCase | RegexOptions.ECMAScript);
            
                var m = rx.Match(job.JobTitle);
                if (m.Success) {
                    job.UserInfo.Name = m.Groups[1].ToString();
                    job.JobTitle = m.Groups[2].ToString();            
                    return true;
                }
            }
        }
        return false;
    }

    private static bool FindUserInTitleUsingDelimiter(PrintJob job) {
        if (string.IsNullOrWhiteSpace(job.Settings.ErpTagUser)) {
            return false;
        }
        JobContext.Logger.Debug("ErpNamehability is enabled with pattern: title{0}user", job.Settings.ErpTagUser);
        // The first group is greedy, so the split is at the last delimiter. With delimiter "@",
        // "a@b@c" gives title "a@b" and user "c". Both parts must be non-empty.
        var rx = new Regex("(.+)" + Regex.Escape(job.Settings.ErpTagUser) + "(.+)", RegexOptions.IgnoreCase | RegexOptions.ECMAScript);
            
        var m = rx.Match(job.JobTitle);
        if (m.Success) {
            job.UserInfo.Name = m.Groups[2].ToString();
            job.JobTitle = m.Groups[1].ToString();            
            return true;
        }
        return false;
    }

    [GeneratedRegex(@"user#([^#]+)#(.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex ErpRegex();
}
