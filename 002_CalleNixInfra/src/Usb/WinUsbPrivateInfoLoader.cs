/*
 * Gathers a USB printer's manufacturer, model, serial, counters and supplies while its print
 * queues are paused. LoadPrivateInfo pauses the port's queues and reads and resolves the
 * manufacturer and model. It asks the rules whether that model is monitored, then tries the
 * inventory's private information. When that data is incomplete, it falls back to the generic PJL
 * loader. Failures are recorded with the USB error monitor, and the queues resume when the using
 * block ends.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models;
using CalleNix.Infra.Native.Inventory;
using Serilog;
using System;
using System.Text.Json;
using System.Threading;

namespace CalleNix.Infra.Usb;

public class WinUsbPrivateInfoLoader : IUsbPrivateInfoLoader
{
    private readonly IInventoryUsb inventoryUsb;
    private readonly IUsbPrivateInfoResolver usbPrivateInfoResolver;
    private readonly IUsbPrinterPauser usbPrinterPauser;
    private readonly IWinUsbGenericInfoLoader winUsbGenericInfoLoader;
    private readonly IUsbErrorMonitor usbErrorMonitor;
    private readonly IUsbRules usbRules;
    private static readonly JsonSerializerOptions jsonOpts = new() { WriteIndented = true };

    public WinUsbPrivateInfoLoader(
        IInventoryUsb inventoryUsb,
        IUsbPrivateInfoResolver usbPrivateInfoResolver,
        IUsbPrinterPauser usbPrinterPauser,
        IWinUsbGenericInfoLoader winUsbGenericInfoLoader,
        IUsbErrorMonitor usbErrorMonitor,
        IUsbRules usbRules)
    {
        this.usbPrivateInfoResolver = usbPrivateInfoResolver;
        this.usbPrinterPauser = usbPrinterPauser;
        this.winUsbGenericInfoLoader = winUsbGenericInfoLoader;
        this.usbErrorMonitor = usbErrorMonitor;
        this.usbRules = usbRules;
        this.inventoryUsb = inventoryUsb;
    }

    public bool LoadPrivateInfo(ClassDevice usbDevice, out UsbPrinterData usbPrinterData)
    {
        using (usbPrinterPauser.PauseUsbPrinter(usbDevice.UsbPort))
        {
            // Assigned first so the out parameter is set even on the early returns.
            usbPrinterData = new UsbPrinterData();

            if (!LoadBasicInfo(usbDevice.DevicePath, out var manufacturer, out var model))
            {
                usbErrorMonitor.RegisterError();
                return false;
            }

            // Blocks synchronously on the async rule check. An ignored model returns false without
            // recording an error.
            if(!usbRules.ShouldMonitor(manufacturer, model, CancellationToken.None).Result)
            {
                Log.Debug("Model: {0} {1} is ignored", manufacturer, model);
                return false;
            }

            // False here covers both an exception and data lacking a serial, manufacturer or
            // model. The generic loader then works on whatever data came back and records an error
            // only when it finds no serial.
            if (!LoadPrivateInfo(usbDevice.DevicePath, manufacturer, model, out usbPrinterData))
            {
                if (!winUsbGenericInfoLoader.LoadInformation(usbDevice, ref usbPrinterData))
                    usbErrorMonitor.RegisterError();
            }

            // Manufacturer, model and port are overwritten with the resolved values whatever
            // either loader set. True is returned even when both loaders came up short.
            usbPrinterData.Model = model;
            usbPrinterData.Manufacturer = manufacturer;
            usbPrinterData.PortName = usbDevice.UsbPort;
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                var json = JsonSerializer.Serialize(usbPrinterData, jsonOpts);
                Log.Debug("USB printer data for port {0} has been collected: {1}", usbDevice.UsbPort, json);
            }

            return true;
        }
    }

    private bool LoadBasicInfo(string devicePath, out string manufacturer, out string model)
    {
        try
        {
            var manufacturerRaw = inventoryUsb.GetManufacturer(devicePath);
            manufacturer = usbPrivateInfoResolver.ResolveManufacturer(manufacturerRaw);
            var modelRaw = inventoryUsb.GetModel(devicePath);
            model = usbPrivateInfoResolver.ResolveModel(modelRaw);

            // Both resolved names must be non-blank. On a false result the out values still hold
            // whatever was resolved.
            return !string.IsNullOrWhiteSpace(manufacturer) && !string.IsNullOrWhiteSpace(model);
        }
        catch (Exception e)
        {
            Log.Error("USB - Error loading basic info for USB device path {0}: {1}", devicePath, e);
        }

        manufacturer = string.Empty;
        model = string.Empty;
        return false;
    }

    private bool LoadPrivateInfo(string devicePath, string manufacturer, string model, out UsbPrinterData printerData)
    {
        try
        {
            var ret = inventoryUsb.GetPrivateInformation(manufacturer, model, devicePath);
            if(ret == null)
                throw new InfraException("GetPrivateInformation returned null");

            printerData = ret;

            // Null lists are replaced with empty ones so later readers, such as the generic
            // loader's counter check, can use them.
            if (printerData.Counters == null)
                printerData.Counters = [];

            if (printerData.Supplies == null)
                printerData.Supplies = [];

            // Success requires serial, manufacturer and model all to be non-blank. Incomplete data
            // stays in printerData for the fallback to extend.
            return !string.IsNullOrWhiteSpace(printerData.SerialNumber) &&
                   !string.IsNullOrWhiteSpace(printerData.Manufacturer) &&
                   !string.IsNullOrWhiteSpace(printerData.Model);
        }
        catch (Exception e)
        {
            Log.Error("USB - Error loading private info for USB device path {0}: {1}", devicePath, e);
        }

        // Reached only after an exception, so the caller gets a fresh object.
        printerData = new();
        return false;
    }
}
