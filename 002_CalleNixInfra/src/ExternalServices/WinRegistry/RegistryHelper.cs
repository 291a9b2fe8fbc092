/*
 * Thin wrapper over Microsoft.Win32.Registry that does nothing off Windows: reads return null,
 * writes are skipped and enumeration returns an empty array.
 */
using System.Runtime.InteropServices;
using CalleNix.Domain.ExternalServices.WinRegistry;
using Microsoft.Win32;
using Serilog;

namespace CalleNix.Infra.ExternalServices.WinRegistry;

public class RegistryHelper : IRegistryHelper
{
    public object GetValue(string keyName, string valueName, object defaultValue)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return null!;

        // Registry.GetValue returns defaultValue when the value is absent and null when the key
        // itself does not exist.
        return Registry.GetValue(keyName, valueName, defaultValue);
    }

    public void SetValue(string keyName, string valueName, object value)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;

        if (string.IsNullOrWhiteSpace(valueName))
        {
            Log.Error("Can't set value for {0}: ValueName is null", keyName);
            return;
        }

        if (value == null)
        {
            Log.Error("Can't set value for {0}: Value is null", keyName);
            return;
        }

        // The value kind is fixed to String for every write, whatever the type of value.
        Registry.SetValue(keyName, valueName, value, RegistryValueKind.String);
    }

    public string[] EnumSubKeys(string keyName)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return Array.Empty<string>();

        // Unlike the other two methods, keyName here is relative to HKEY_LOCAL_MACHINE; a missing
        // key gives an empty array.
        using var key = Registry.LocalMachine.OpenSubKey(keyName);
        return key?.GetSubKeyNames() ?? Array.Empty<string>();
    }
}
