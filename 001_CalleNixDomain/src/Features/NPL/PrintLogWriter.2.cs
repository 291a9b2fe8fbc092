/*
 * Serializes a print log as indented ISO-8859-1 XML into a file in the print log folder. The file
 * name is built from the log version, the creation time, this machine's first dotted network
 * address and three random letters.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.NPL;

public class PrintLogWriter : IPrintLogWriter
{
    public void Write(PrintLogRoot printLog)
    {
        var filename = GenerateNPLFileName(printLog);
        Log.Information("Writting NPL to {0}", filename);
        // Declared before the writer, so it is disposed after it; the writer is disposed first and
        // flushes the XML into the still-open stream.
        using var fileStream = File.OpenWrite(filename);
        var writerSettings = new XmlWriterSettings {
            Encoding = Encoding.GetEncoding("iso-8859-1"),
            CloseOutput = true,
            Indent = true
        };
        using var writer = XmlWriter.Create(fileStream, writerSettings);
        var serializer = new XmlSerializer(printLog.GetType());
        serializer.Serialize(writer, printLog);
    }

    private string GenerateNPLFileName(PrintLogRoot printLog)
    {
        // Uses only the first network address and expects four dot-separated parts; with fewer
        // parts the indexing below throws.
        var ip = printLog.PrintLog.ComputerMetaData.NetworkAddresses[0].IP.Split(".");
        // Each address part is left-padded to three digits, so "7" becomes "007", and the
        // timestamp keeps milliseconds.
        var fileName = string.Format(CultureInfo.InvariantCulture, "{0:00}-{1}{2}-{3:yyyyMMddHHmmssfff}-{4}{5}{6}{7}-{8}.NPL", 
                                                                  printLog.PrintLog.Version, //Arquivo versão Área de impressão
                                                                  0, //Arquivo MARK TYPE 
                                                                  0, //Arquivo DECIMAL INDICATOR POSITION MARK TYPE
                                                                  printLog.PrintLog.CreatedDate, //Arquivo timestamp
                                                                  ip[0].PadLeft(3, '0'), //Arquivo code
                                                                  ip[1].PadLeft(3, '0'), //Arquivo code
                                                                  ip[2].PadLeft(3, '0'), //Arquivo code
                                                                  ip[3].PadLeft(3, '0'), //Arquivo code
                                                                  RandomNPLString()); //Arquivo aleatório

        return Path.Combine(ServiceDefaults.PrintLogsFolder, fileName);
    }

    private static string RandomNPLString()
    {
        //This method generates a random string of three uppercase letters
        var random = new Random();
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        // 26 letters over three positions give 17,576 suffixes, which keeps names apart when the
        // version, millisecond and address match.
        return new string(Enumerable.Repeat(chars, 3)
            .Select(s => s[random.Next(s.Length)]).ToArray());
    }
}
