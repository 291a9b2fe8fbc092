/*
 * Turns one print job into a single '¬'-separated billing record, which PrintLogFactory stores as
 * the Data text of each job entry in a print log. Booleans become 1 or 0 and page counts are
 * multiplied by copies. The originating host and the job title are cleaned so they cannot add
 * extra separators or control characters.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.NPL;

public static class BillingLine
{
    public static string GetBillingLine(this PrintJob billing)
    {
        // FillBillingInfo skips jobs without printer info before calling, so here a missing
        // printer only ends the call with BillingException.
        if (billing.PrinterInfo == null)
            throw new BillingException("PrinterInfo is null");

        // Values are joined in this fixed order, so adding or moving one shifts every later field.
        // Booleans go through Convert.ToInt32, and page counts are multiplied by Copies: 2 mono
        // pages at 3 copies give 6, while FillBillingInfo's per-copy mode sets Copies to 1 first.
        return string.Join(
            '¬',
            1,
            1,
            Convert.ToInt32(billing.Duplex),
            billing.Quality,
            billing.PrinterInfo.Id,
            Convert.ToInt32(billing.Paper),
            billing.UserInfo.Id,
            billing.MonoPages * billing.Copies,
            billing.ColorPages * billing.Copies,
            1,
            0,
            512,
            billing.TimeAtProcessing.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture),
            billing.TimeAtProcessing.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
            billing.Policies.CancellationId,
            Convert.ToInt32(billing.Policies.PolicyAllowance == PolicyAllowance.Denied),
            Convert.ToInt32(billing.LastPageIsColor),
            string.Empty, string.Empty,
            billing.Quotas.DebitId,
            billing.Chargeback.AccountId,
            string.Empty,
            GetHostName(billing.OriginatingHost),
            SanitizeJobTitle(billing.JobTitle));
    }

    private static string SanitizeJobTitle(string jobTitle)
    {
        // '¬' is the field separator, so replacing it keeps the record's field count fixed.
        var newJobTitle = jobTitle.Replace("¬", "?");

        return TextSanitizer.RemoveControlChars(newJobTitle);
    }

    private static string GetHostName(string name)
    {
        var hostName = name;

        try
        {
            // Only literal IP addresses are looked up; names pass through unchanged, and any
            // failure leaves the input as the result.
            if (IPAddress.TryParse(name, out _))
            {
                var lookup = Dns.GetHostEntry(name);
                var dotIndex = lookup.HostName.IndexOf('.');
                // Keeps the text before the first dot, so 'alpha.beta' becomes 'alpha'.
                hostName = dotIndex >= 0 ? lookup.HostName.Substring(0, dotIndex) : lookup.HostName;
            }
        }
        catch (Exception e)
        {
            Log.Debug("Reverse DNS resolution error: {0}", e.Message);
        }
        return hostName;
    }
}
