/*
 * Serializes a status log root to an indented ISO-8859-1 XML file in the status logs folder. The
 * file name is built from the log version, its creation time and the first network address of the
 * computer metadata.
 */
using CalleNix.Domain.Models;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Logger = Serilog.Log;

namespace CalleNix.Domain.Features.NSL;

public class StatusLogWriter : IStatusLogWriter
{
    public void Write(StatusLogRoot statusLog)
    {
        var filename = GenerateNSLFileName(statusLog);

        // Because CloseOutput is true, disposing the XmlWriter at the end of the inner block
        // flushes the XML and closes the file stream.
        var xmlSettings = new XmlWriterSettings()
        {
            Encoding = Encoding.GetEncoding("iso-8859-1"),
            CloseOutput = true,
            Indent = true
        };

        Logger.Information("Writting NSL to {0}", filename);
        using var fileStream = File.OpenWrite(filename);
        using (var writer = XmlWriter.Create(fileStream, xmlSettings))
        {
            var serializer = new XmlSerializer(statusLog.GetType());
            serializer.Serialize(writer, statusLog);
        }
    }

    private static string GenerateNSLFileName(StatusLogRoot statusLog)
    {
        var netAddr = statusLog.StatusLog.ComputerMetadata.NetworkAddresses[0].IP.Split(".");
        var fileName = string.Format(CultureInfo.InvariantCulture,
                                        "{0:00}-{1}{2}-{3:yyyyMMddHHmmssfff}-{4}{5}{6}{7}-USB.NSL",
                                        statusLog.StatusLog.Version,
                                        0,
                                        0,
                                        statusLog.StatusLog.CreatedDate,
                                        netAddr[0].PadLeft(3, '0'),
                                        netAddr[1].PadLeft(3, '0'),
                                        netAddr[2].PadLeft(3, '0'),
                                        netAddr[3].PadLeft(3, '0'));

        return Path.Combine(Defaults.ServiceDefaults.StatusLogsFolder, fileName);
    }
}
