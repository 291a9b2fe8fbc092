/*
 * Reads a USB printer's manufacturer, model, queue name and private data, each by its device path.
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
