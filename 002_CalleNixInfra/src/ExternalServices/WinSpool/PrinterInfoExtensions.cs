/*
 * Builds a fingerprint of a printer's configuration by joining its name, driver, share, separator
 * file, port and attributes, with null fields treated as empty. The result is hashed with SHA-256
 * over UTF-8, so any change to these fields gives a different string.
 */
using System.Security.Cryptography;
using System.Text;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public static class PrinterInfoExtensions
    {
        public static string GetCheckSum(this PRINTER_INFO_2 printerInfo)
        {
            StringBuilder strBuilder = new();

            strBuilder
                .Append(printerInfo.pPrinterName ?? string.Empty)
                .Append(printerInfo.pDriverName ?? string.Empty)
                .Append(printerInfo.pShareName ?? string.Empty)
                .Append(printerInfo.pSepFile ?? string.Empty)
                .Append(printerInfo.pPortName ?? string.Empty)
                .Append(printerInfo.Attributes);

            using HashAlgorithm hashAlgorithm = SHA256.Create();

            // The 32 hash bytes come out as uppercase hex pairs joined by dashes, 95 characters in
            // all.
            return BitConverter.ToString(hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(strBuilder.ToString())));
        }
    }
}
