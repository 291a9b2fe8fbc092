/*
 * Reads and writes per-printer values in the registry under the spooler's Printers key, where each
 * printer has a subkey named after it. GetPrinterId allocates IDs from a counter stored on the
 * parent key. GetSeparatorFile turns a missing or blank value into an empty string. SetValue and
 * GetValue pass straight through to the registry helper with the printer's subkey path.
 */
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.Models;
using System.Data;
using System.IO;

namespace CalleNix.Infra.ExternalServices.WinSpool;
public class WinPrinterRegistry : IWinPrinterRegistry
{
    private readonly IRegistryHelper registryHelper;
    /// <summary>
    /// This is the parent key that holds the ID counter. Per-printer paths append a backslash and
    /// the printer name to it.
    /// </summary>
    private const string printersKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers";

    public WinPrinterRegistry(IRegistryHelper registryHelper)
    {
        this.registryHelper = registryHelper;
    }

    /// <summary>
    /// Returns the stored ID, or allocates one from a machine-wide counter. If JalvaTecIDCount is
    /// "7", the printer gets "8" and the counter becomes "8". A missing or non-numeric counter
    /// starts the IDs at "1".
    /// </summary>
    public string? GetPrinterId(string printerName)
    {
        object? printerId = registryHelper.GetValue($@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\{printerName}", "JalvaTecID", null);
        if (printerId is not null)
        {
            // The stored value must be a string, because the cast throws InvalidCastException for
            // any other registry type.
            return (string)printerId;
        }

        int newIdCounter = 0;
        object? currentIdCounter = registryHelper.GetValue(printersKey, "JalvaTecIDCount", null);
        if (currentIdCounter is not null && int.TryParse((string)currentIdCounter, out int parsedId))
        {
            newIdCounter = parsedId;
        }

        newIdCounter++;

        // The ID is written to the printer's subkey first and then to the counter, both as decimal
        // strings.
        registryHelper.SetValue($@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\{printerName}", "JalvaTecID", newIdCounter.ToString());
        registryHelper.SetValue(printersKey, "JalvaTecIDCount", newIdCounter.ToString());

        return newIdCounter.ToString();
    }

    public string GetSeparatorFile(string printerName)
    {
        object? separatorFile = registryHelper.GetValue($@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\{printerName}", "Separator File", null);
        if (separatorFile is null)
        {
            return string.Empty;
        }
        else if (string.IsNullOrWhiteSpace((string)separatorFile))
        {
            return string.Empty;
        }
        return (string)separatorFile;
    }

    public void SetValue(string printerName, string key, string value)
    {
        registryHelper.SetValue($@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\{printerName}", key, value);
    }

    public object GetValue(string printerName, string settingName)
    {
        // The default passed is null, so a missing value returns null.
        return registryHelper.GetValue($@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\{printerName}", settingName, null);
    }
}
