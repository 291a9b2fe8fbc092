/*
 * Rewrites a job's user name and title from patterns inside the title when ErpNamehabilityEnabled
 * is set. Three matchers are tried in order: the fixed USER# pattern, then each configured ERP
 * user token, then the ErpTagUser delimiter. The first that succeeds wins. On success the domain
 * becomes the configured ERP domain marked as a network domain, and the name and title are
 * trimmed. Any exception is logged and leaves in place whatever fields had already changed.
 */
namespace CalleNix.Domain.Features.Settings;
using System;
using System.Text.RegularExpressions;
using Commons.Contexts;
using Models;

public partial class ErpNamehabilityFeature : IErpNamehabilityFeature
{
    private readonly Regex userRx = ErpRegex();

    public void ExecuteFeature(PrintJob job)
    {
        if (!job.Settings.ErpNamehabilityEnabled)
            return;

        JobContext.Logger.Information("ErpNamehability is enabled in the Portal360");

        try
        {
            if (FindUserInTitle(job) || FindUserInTitleUsingToken(job) || FindUserInTitleUsingDelimiter(job))
            {
                JobContext.Logger.Information("Job title and username have been change by the ErpNamehability feature. Domain will be changed to {0}", job.Settings.ErpNameabilityDomain);
                job.UserInfo.Domain = job.Settings.ErpNameabilityDomain.Trim();  
                job.UserInfo.DomainType = DomainType.Network; 
                job.UserInfo.Name = job.UserInfo.Name.Trim();
                job.JobTitle = job.JobTitle.Trim();
            }
        }
        catch (Exception e)
        {
            JobContext.Logger.Error("Error in the ErpNamehability feature: {0}", e);
        }
    }

    private bool FindUserInTitle(PrintJob job)
    {
        JobContext.Logger.Debug("ErpNamehability is enabled with pattern: USER#user#title");
        
        JobContext.Logger.Debug("Remark: the uppercase USER# is a token and not the username");
        
        // Example: title "USER#u1#Report.pdf" gives name "u1" and title "Report.pdf". Matching
        // ignores case and is not anchored, so text before "user#" is dropped.
        var m = userRx.Match(job.JobTitle);

        if (!m.Success) return false;
        
        job.UserInfo.Name = m.Groups[1].ToString();
        
        job.JobTitle = m.Groups[2].ToString();

        return true;
    }

    private static bool FindUserInTitleUsingToken(PrintJob job)
    {
        foreach (string t in job.Settings.ErpUserTokens)
        {
            if (!string.IsNullOrWhiteSpace(t))
            {
                JobContext.Logger.Debug("ErpNamehability is enabled with pattern: user{0}title", t);

                var escapedString = Regex.Escape(t);

                // Group 1 takes a run of characters that are not in the token, then the token must
                // follow. With token "-", title "u1-Invoice" gives name "u1" and title "Invoice".
                var ut = new Regex($@"([^{escapedString}]+){escapedString}{"{1}"}(.*)", RegexOptions.IgnoreCase | RegexOptions.ECMAScript);

                var m = ut.Match(job.JobTitle);

                if (m.Success)
                {
                    job.UserInfo.Name = m.Groups[1].ToString();
                    job.JobTitle = m.Groups[2].ToString();
                    return true;
                }
            }
        }

        return false;
    }

    private static bool FindUserInTitleUsingDelimiter(PrintJob job)
    {
        if (string.IsNullOrWhiteSpace(job.Settings.ErpTagUser))
            return false;

        JobContext.Logger.Debug("ErpNamehability is enabled with pattern: title{0}user", job.Settings.ErpTagUser);

        // The greedy first group makes the last occurrence of the tag split the title. With tag
        // "@", "Report@u1" gives title "Report" and name "u1".
        var ut2 = new Regex("(.+)" + Regex.Escape(job.Settings.ErpTagUser) + "(.+)", RegexOptions.ECMAScript | RegexOptions.IgnoreCase);

        var m = ut2.Match(job.JobTitle);

        if (!m.Success) return false;

        job.UserInfo.Name = m.Groups[2].ToString();
        job.JobTitle = m.Groups[1].ToString();
        return true;
    }

    [GeneratedRegex(@"user#([^#]+)#(.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex ErpRegex();
}
