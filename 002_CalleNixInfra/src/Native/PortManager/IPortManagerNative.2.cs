/*
 * Adds a named printer port at an address or deletes one by name, each returning a bool.
 */
namespace CalleNix.Infra.Native.PortManager;

public interface IPortManagerNative
{
    bool AddPrinterPort(string portName, string portAddr);
    bool DeletePrinterPort(string portName);
}
