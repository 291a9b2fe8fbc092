/*
 * Declares registry reads with a caller-supplied default, plus writes and subkey enumeration by
 * key name.
 */
namespace CalleNix.Domain.ExternalServices.WinRegistry;

public interface IRegistryHelper
{
    object GetValue(string keyName, string valueName, object defaultValue);
    void SetValue(string keyName, string valueName, object value);

    string[] EnumSubKeys(string keyName);
}
