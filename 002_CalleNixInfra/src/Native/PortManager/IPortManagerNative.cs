/*
 * Declares adding a printer port by name and address, and deleting one by name.
 */
namespace CalleNix.Infra.Native.PortManager;
public interface IPortManagerNative
{
    bool AddPrinterPort(string portName, string portAddr);
    bool DeletePrinterPort(string portName);
}
