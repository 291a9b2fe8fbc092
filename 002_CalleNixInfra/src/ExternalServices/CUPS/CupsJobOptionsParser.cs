/*
 * Extracts the job UUID, the creation and processing timestamps and the originating host from a
 * CUPS option string, each with its own regex that captures the text after 'name=' up to the next
 * space. Missing or unusable values get fallbacks instead of errors: an empty UUID, the current
 * local time, or 'localhost'.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Models;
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
        return new CupsJobOptions
        {
            JobUuid = ParseUuid(additionalOptions),
            TimeAtProcessing = ParseTimestamp(additionalOptions, dateProcessingRx),
            TimeAtCreation = ParseTimestamp(additionalOptions, dateCreationRx),
            OriginatingHost = ParseOriginatingHost(additionalOptions)
        };
    }

    private string ParseUuid(string additionalOptions)
    {
        var m = uuidRx.Match(additionalOptions);
        if (!m.Success) return string.Empty;
        return m.Groups[1].ToString();
    }

    /// <summary>
    /// Reads the captured text as Unix seconds and converts it to local time, so 0 becomes the Unix
    /// epoch shown in the server's zone. A missing match, a non-numeric value or one beyond int
    /// range falls back to DateTime.Now, and the last two cases also log an error.
    /// </summary>
    private static DateTime ParseTimestamp(string additionalOptions, Regex rx)
    {
        var m = rx.Match(additionalOptions);
        if (m.Success)
        {
            try
            {
                var unixDate = DateTimeOffset.FromUnixTimeSeconds(int.Parse(m.Groups[1].ToString()));
                return unixDate.LocalDateTime;
            }
            catch (Exception)
            {
                JobContext.Logger.Error("Job has a invalid timestamp: " + m.Groups[1].ToString());
            }
        }
        return DateTime.Now;
    }

    private string ParseOriginatingHost(string additionalOptions)
    {
        var m = hostRx.Match(additionalOptions);
        if (!m.Success) return "localhost";

        foreach (var match in ipv6Rx.Matches(m.Groups[1].ToString()))
        {
            var val = match.ToString();
            if (
                !string.IsNullOrWhiteSpace(val) &&
                IPAddress.TryParse(val, out IPAddress ip) &&
                ip.AddressFamily == AddressFamily.InterNetworkV6
            )
                return val;
        }

        return m.Groups[1].ToString();

    }

    [GeneratedRegex("job-uuid=([^ ]+)", RegexOptions.Compiled | RegexOptions.ECMAScript)]
    private static partial Regex UuidRegex();

    [GeneratedRegex("job-originating-host-name=([^ ]+)", RegexOptions.Compiled | RegexOptions.ECMAScript)]
    private static partial Regex HostRegex();

    [GeneratedRegex("time-at-processing=([^ ]+)", RegexOptions.Compiled | RegexOptions.ECMAScript)]
    private static partial Regex DateProcessRegex();

    [GeneratedRegex("time-at-creation=([^ ]+)", RegexOptions.Compiled | RegexOptions.ECMAScript)]
    private static partial Regex DateCreationRegex();

    [GeneratedRegex(@"[0-9a-fA-F: ]+", RegexOptions.Compiled | RegexOptions.ECMAScript)]
    private static partial Regex Ipv6Regex();
}
