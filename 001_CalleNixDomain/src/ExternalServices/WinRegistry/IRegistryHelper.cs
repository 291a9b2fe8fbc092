/*
 * Reads a registry value with a fallback default, writes a value, and lists a key's subkey names.
 */
using System;

namespace CalleNix.Domain.ExternalServices.WinRegistry
{
    public interface IRegistryHelper
    {
        object GetValue(string keyName, string valueName, object defaultValue);
        void SetValue(string keyName, string valueName, Object value);
        string[] EnumSubKeys(string keyName);
    }
}
