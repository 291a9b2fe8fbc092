/*
 * Turns the output of `lpstat -v` into a list of CUPS queue names and device URIs. Before reading
 * the queues it collects resolved Avahi (mDNS) services once. A queue URI whose host part names an
 * Avahi service is rewritten to that service's IP on port 9100. Other URIs are parsed as written,
 * and unparsable ones become null. When Avahi gives no output, no URI is rewritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Infra.ExternalServices.CUPS;

public partial class CupsPrintersParser(IUnixProcessCaller unixProcessCaller) : Domain.Features.CUPS.ICupsPrintersParser
{
    public List<CupsPrinterInfo> Parse()
    {
        var raw = unixProcessCaller.CallProcess("/usr/bin/lpstat", "-v");
        var avahiEntries = ParseAvahiEntries();
        var printers = new List<CupsPrinterInfo>();

        var names = PrinterListRegex().Matches(raw).Select(r => r.Groups);
        foreach (var groups in names)
        {
            var printerName = groups[1].ToString();
            var printerInfo = new CupsPrinterInfo
            {
                DeviceUri = TryParseDeviceUri(groups[2].ToString(), avahiEntries),
                PrinterName = printerName
            };
            printers.Add(printerInfo);
        }

        return printers;
    }

    /// <summary>
    /// The Avahi lookup is tried first; only when it finds no matching service is the raw text
    /// parsed as a URI, and a format error yields null instead of failing the whole list.
    /// </summary>
    private static Uri? TryParseDeviceUri(string rawUri, List<AvahiEntry> avahiEntries)
    {
        if (TryParseDeviceUriWithAvahi(rawUri, avahiEntries, out var uri))
        {
            return uri;
        }

        try
        {
            return new Uri(rawUri);
        }
        catch (UriFormatException)
        {
            Log.Error("Printer has a invalid URI format: {0}", rawUri);
        }

        return null;
    }

    private static bool TryParseDeviceUriWithAvahi(string rawUri, List<AvahiEntry> avahiEntries, out Uri? uri)
    {
        try
        {
            var decodedUri = Uri.UnescapeDataString(rawUri);

            var hostnameExtracter = new Regex("(.*)://([^/\\.]+)");
            var match = hostnameExtracter.Match(decodedUri);
            if (match.Success)
            {
                var hostname = match.Groups[2].ToString();
                
                var avahiMatches = avahiEntries.Where(a => hostname == a.Name).ToList();
                if (avahiMatches.Count > 0)
                {
                    var matched = avahiMatches[0];
                    var builder = new UriBuilder
                    {
                        Host = matched.Ip,
                        Port = 9100,
                        Scheme = match.Groups[1].ToString()
                    };

                    uri = builder.Uri;
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Debug("Could not resolve avahi address {0}: {1}", rawUri, ex.Message);
        }

        uri = null;
        return false;
    }

    /// <summary>
    /// Runs avahi-browse in parsable, resolving mode that exits after the dump; if the call throws,
    /// the output stays empty and so does the list. Each line is split on ';' and only lines with
    /// at least nine fields, as resolved entries have, are kept: field 3 is the service name, 6 the
    /// host name, 7 the address and 8 the port.
    /// </summary>
    private List<AvahiEntry> ParseAvahiEntries()
    {
        var result = "";
        try
        {
            result = unixProcessCaller.CallProcess("/usr/bin/avahi-browse", "--all --resolve -t -p");
        }
        catch (Exception ex)
        {
            Log.Debug("Avahi is not available: {0}", ex.Message);
        }

        var entries = new List<AvahiEntry>();
        try
        {
            using var reader = new StringReader(result);
            string current;
            while ((current = reader.ReadLine()) != null)
            {
                var parts = current.Split(';');
                if (parts.Length >= 9)
                {
                    // Avahi writes some characters as a backslash and three decimal digits; each
                    // such sequence becomes the character with that code, so "Office\032Printer"
                    // becomes "Office Printer" and can match the host taken from an lpstat URI.
                    var name = Regex.Replace(parts[3], @"\\([0-9]{3})", m => ((char)int.Parse(m.Groups[1].ToString())).ToString() ?? "");
                    entries.Add(new AvahiEntry
                    {
                        Name = name,
                        HostName = parts[6],
                        Ip = parts[7],
                        Port = parts[8]
                    });
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error parsing cups-browsed result", ex.Message);
        }

        return entries;
    }

    [GeneratedRegex(" ([^ ]*) *: *(.*)$", RegexOptions.Multiline | RegexOptions.Compiled)]
    private static partial Regex PrinterListRegex();
}
