/*
 * Turns a print job into one '¬'-separated record of job, printer, user, page, time and account
 * fields, as an extension method on PrintJob. When the originating host is an IP address, it is
 * replaced by the short reverse-DNS name.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using Serilog;
using System;
using System.Globalization;
using System.Net;

namespace CalleNix.Domain.Features.NPL
{
    public static class BillingLine
    {
        public static string GetBillingLine(this PrintJob billing)
        {
            // Throws when printer info is missing; PrintLogFactory skips such jobs before it calls
            // this method.
            if (billing.PrinterInfo == null)
            {
                throw new BillingException("PrinterInfo is null");
            }

            // The argument order is the record layout. Page counts are multiplied by Copies, which
            // the factory sets to 1 when it expands copies. The timestamp is split into invariant
            // date and time fields. Any '¬' in the title becomes '?' so the title cannot add a
            // field.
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
                string.Empty,
                string.Empty,
                billing.Quotas.DebitId,
                billing.Chargeback.AccountId,
                string.Empty,
                GetHostName(billing.OriginatingHost),
                billing.JobTitle.Replace("¬", "?")
            );
        }

        private static string GetHostName(string name)
        {
            var hostName = name;
            try
            {
                // Only IP literals are resolved; a plain host name passes through unchanged.
                if (IPAddress.TryParse(name, out _))
                {
                    var h = Dns.GetHostEntry(name);
                    var dotIndex = h.HostName.IndexOf('.');
                    // Keeps the part before the first dot, so "pc01.corp.local" becomes "pc01",
                    // and a name without dots is kept whole.
                    hostName = dotIndex < 0 ? h.HostName : h.HostName[..dotIndex];
                }
            }
            catch (Exception e)
            {
                // On a lookup failure the original string is returned and the error is only logged
                // at Debug level.
                Log.Debug("Reverse DNS resolution error: {0}", e.Message);
            }

            return hostName;
        }
    }
}
