/*
 * Lists the kinds of printer monitor: add or edit, remove, USB and network.
 */
namespace CalleNix.Infra.ExternalServices.WinSpool.Monitors;

public enum PrinterMonitorTypes
{
    AddOrEdit,
    Remove,
    Usb,
    Network
}
