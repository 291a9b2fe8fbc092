/*
 * Pulls four values out of a CUPS job's additional-options string, where each value runs from its
 * "key=" up to the next space. Missing values fall back to an empty uuid, the current local time
 * or "localhost".
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Models;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace CalleNix.Infra.ExternalServices.CUPS;

public partial class CupsJobOptionsParser : ICupsJobOptionsParser
{
    private readonly Regex uuidRx = UuidRegex();
    private readonly Regex hostRx = HostRegex();
    private readonly Regex dateProcessingRx = DateProcessRegex();
    private readonly Regex dateCreationRx = DateCreationRegex();
    private readonly Regex ipv6Rx = Ipv6Regex();

    public CupsJobOptions Parse(string additionalOptions)
    {
        var options = new CupsJobOptions
        {
            JobUuid = ParseUuid(additionalOptions),
            TimeAtProcessing = ParseTimestamp(additionalOptions, dateProcessingRx),
            TimeAtCreation = ParseTimestamp(additionalOptions, dateCreationRx),
            OriginatingHost = ParseOriginatingHost(additionalOptions),
        };
        return options;
    }

    private string ParseUuid(string additionalOptions)
    {
        var match = uuidRx.Match(additionalOptions);
        if (!match.Success)
            return string.Empty;
        return match.Groups[1].ToString();
    }

    /// <summary>
    /// The value is read as Unix seconds and turned into local time, so 60 becomes one minute after
    /// the epoch. A non-numeric value, or one beyond int range, makes int.Parse throw; this is
    /// logged and replaced by DateTime.Now, as is a missing key.
    /// </summary>
    private static DateTime ParseTimestamp(string additionalOptions, Regex rx)
    {
        var match = rx.Match(additionalOptions);
        if (match.Success)
        {
            try
            {
                var result = DateTimeOffset.FromUnixTimeSeconds(int.Parse(match.Groups[1].ToString()));
                return result.LocalDateTime;
            }
            catch (Exception)
            {
                JobContext.Logger.Error("Job has a invalid timestamp: " + match.Groups[1].ToString());
            }
        }

        return DateTime.Now;
    }

    private string ParseOriginatingHost(string additionalOptions)
    {
        var match = hostRx.Match(additionalOptions);
        if (!match.Success)
            return "localhost";

        var ipMatchs = ipv6Rx.Matches(match.Groups[1].ToString());

        foreach (var ipMatch in ipMatchs)
        {
            //Check if it is IPv6
            var ipString = ipMatch.ToString();
            if (ipString is not null && IPAddress.TryParse(ipString, out var ipAddress) &&
                ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return ipString;
            }
        }

        return match.Groups[1].ToString();
    }

    //job-uuid=urn:uuid:00000000-0000-0000-0000-00f7a400af1e 
    [GeneratedRegex("job-uuid=([^ ]+)", RegexOptions.Compiled | RegexOptions.ECMAScript)]
    private static partial Regex UuidRegex();

    [GeneratedRegex("job-originating-host-name=([^ ]+)", RegexOptions.Compiled | RegexOptions.ECMAScript)]
    private static partial Regex HostRegex();

    [GeneratedRegex("time-at-processing=([^ ]+)", RegexOptions.Compiled | RegexOptions.ECMAScript)]
    private static partial Regex DateProcessRegex();

    [GeneratedRegex("time-at-creation=([^ ]+)", RegexOptions.Compiled | RegexOptions.ECMAScript)]
    private static partial Regex DateCreationRegex();

    /// <summary>
    /// Spaces in the class never occur here, because the host value captured by HostRegex stops at
    /// the first space.
    /// </summary>
    [GeneratedRegex(@"[0-9a-fA-F: ]+", RegexOptions.Compiled | RegexOptions.ECMAScript)]
    private static partial Regex Ipv6Regex();
}
