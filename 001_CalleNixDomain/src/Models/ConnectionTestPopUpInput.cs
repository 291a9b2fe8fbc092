/*
 * Holds the printer IP for the connection-test pop-up; the IP is required and must be set when the
 * object is created.
 */
namespace CalleNix.Domain.Models;

#nullable disable

public class ConnectionTestPopUpInput : PopUpInputBase
{
    public required string PrinterIpAddress {get;set;}

    public ConnectionTestPopUpInput() : base(InterfaceType.ConnectionTest) {}
}
