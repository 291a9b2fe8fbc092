/*
 * Holds the title and printer list for the contingency pop-up; the constructor fixes its kind to
 * Contingency.
 */
namespace CalleNix.Domain.Models;

public class ContingencyPopUpInput : PopUpInputBase
{
    public string                       Title {get;set;} = string.Empty;
    public List<PrinterContingencyInfo> Printers {get;set;} = new();

    public ContingencyPopUpInput() : base(InterfaceType.Contingency) {}
}
