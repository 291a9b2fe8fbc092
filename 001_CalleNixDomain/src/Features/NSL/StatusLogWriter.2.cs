/*
 * Serializes a status-log root to an indented XML file, encoded as ISO-8859-1, in the status-logs
 * folder. The file name carries the log version, the creation time to the millisecond and the
 * first network address with each octet padded to three digits, followed by a -USB.NSL suffix.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.NSL
{
    public class StatusLogWriter : IStatusLogWriter
    {
        public void Write(StatusLogRoot statusLog)
        {
            string output = GenerateNSLFileName(statusLog);
            Log.Information("Writting NSL to {0}", output);

            using (var xmlStream = File.OpenWrite(output))
            {
                var settings = new XmlWriterSettings
                {
                    Encoding = Encoding.GetEncoding("iso-8859-1"),
                    CloseOutput = true,
                    Indent = true
                };

                // With CloseOutput set, disposing the XmlWriter also closes the underlying file
                // stream.
                using (XmlWriter streamWriter = XmlWriter.Create(xmlStream, settings))
                {
                    var serializer = new XmlSerializer(statusLog.GetType());
                    serializer.Serialize(streamWriter, statusLog);
                }
            }
        }

        private static string GenerateNSLFileName(StatusLogRoot statusLog)
        {
            // Requires at least one network address whose IP splits on '.' into four or more
            // parts; otherwise the indexing below throws and no file is written.
            string[] ipSplit = statusLog.StatusLog.ComputerMetadata.NetworkAddresses[0].IP.Split(".");
            // Version 3 is formatted as "03", and the two zeros after it are fixed literals. Each
            // octet is left-padded to three digits, so 5 becomes "005" and 10 becomes "010".
            string fileName = string.Format(CultureInfo.InvariantCulture, "{0:00}-{1}{2}-{3:yyyyMMddHHmmssfff}-{4}{5}{6}{7}-USB.NSL",
                                                statusLog.StatusLog.Version,
                                                0,
                                                0,
                                                statusLog.StatusLog.CreatedDate,
                                                ipSplit[0].PadLeft(3, '0'),
                                                ipSplit[1].PadLeft(3, '0'),
                                                ipSplit[2].PadLeft(3, '0'),
                                                ipSplit[3].PadLeft(3, '0'));

            return Path.Combine(ServiceDefaults.StatusLogsFolder, fileName);
        }
    }
}
