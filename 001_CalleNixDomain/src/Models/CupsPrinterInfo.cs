/*
 * Describes a CUPS printer queue by its name and device URI, and derives a SHA-256 checksum from
 * them.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;

namespace CalleNix.Domain.Models;

#nullable disable

[ExcludeFromCodeCoverage]
public class CupsPrinterInfo
{
    public string   PrinterName {get;set;} = string.Empty;
    public Uri      DeviceUri {get;set;}

    /// <summary>
    /// Joins name, device URI, network address and driver with no separator, then hashes the UTF-8
    /// bytes. The result is returned as hyphen-separated uppercase hex pairs, 95 characters for the
    /// 32-byte hash. A null name or URI adds nothing to the input.
    /// </summary>
    public string GetCheckSum(string networkAddress, string driver)
    {
        StringBuilder sb = new();
            sb.Append(PrinterName ?? string.Empty);
            sb.Append(DeviceUri?.ToString() ?? string.Empty);
            sb.Append(networkAddress);
            sb.Append(driver);

        using SHA256 sha256 = SHA256.Create();
            return BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())));
    }      
}
