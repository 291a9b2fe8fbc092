/*
 * Serializes a PrintLogRoot as indented ISO-8859-1 XML into the print logs folder under a
 * generated name. The name packs the document version, the creation time, the first network
 * address and three random letters.
 */
using CalleNix.Domain.Models;
using Serilog;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace CalleNix.Domain.Features.NPL
{
    public class PrintLogWriter : IPrintLogWriter
    {
        public void Write(PrintLogRoot printLog)
        {
            var nplFile = GenerateNPLFileName(printLog);

            Log.Information("Writting NPL to {0}", nplFile);

            using var file = File.OpenWrite(nplFile);

            // With CloseOutput set, disposing the XmlWriter also closes the file stream.
            var xmlSettings = new XmlWriterSettings
            {
                Encoding = Encoding.GetEncoding("iso-8859-1"),
                CloseOutput = true,
                Indent = true,
            };

            using XmlWriter writer = XmlWriter.Create(file, xmlSettings);

            XmlSerializer xsSubmit = new XmlSerializer(printLog.GetType());

            xsSubmit.Serialize(writer, printLog);
        }

        private string GenerateNPLFileName(PrintLogRoot printLog)
        {
            // The first network address must be dotted IPv4 with four parts; otherwise indexing b
            // throws.
            var b = printLog.PrintLog.ComputerMetaData.NetworkAddresses[0].IP.Split(".");

            var fileName = string.Format(
                CultureInfo.InvariantCulture,
                "{0:00}-{1}{2}-{3:yyyyMMddHHmmssfff}-{4}{5}{6}{7}-{8}.NPL",
                printLog.PrintLog.Version,
                (0),
                (0),
                printLog.PrintLog.CreatedDate,
                b[0].PadLeft(3, '0'),
                b[1].PadLeft(3, '0'),
                b[2].PadLeft(3, '0'),
                b[3].PadLeft(3, '0'),
                RandomNPLString()
            );

            return Path.Combine(Defaults.ServiceDefaults.PrintLogsFolder, fileName);
        }

        private static string RandomNPLString()
        {
            Random random = new();

            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            // Three letters from A to Z give 17,576 combinations, so two files created in the same
            // millisecond from the same address usually get different names.
            return new string(
                Enumerable.Repeat(chars, 3).Select(s => s[random.Next(s.Length)]).ToArray()
            );
        }
    }
}
