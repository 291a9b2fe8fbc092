/*
 * Declares USB printer lookups by device path: manufacturer, model, queue name, and UsbPrinterData
 * given manufacturer, model and path.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.Native.Inventory;

public interface IInventoryUsb
{
    UsbPrinterData GetPrivateInformation(string manufacturerName, string modelName, string devicePath);
    string GetManufacturer(string devicePath);
    string GetModel(string devicePath);
    string GetQueueName(string devicePath);
}
