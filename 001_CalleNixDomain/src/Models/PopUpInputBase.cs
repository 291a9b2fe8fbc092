namespace CalleNix.Domain.Models;

#nullable disable

/// <summary>
/// Fields shared by every pop-up request; Type tells the pop-up program which dialog to show.
/// </summary>
public abstract class PopUpInputBase
{
    public InterfaceType Type { get; set; }
    public string PrinterName { get; set; } = string.Empty;
    public string JobTitle { get; set; } = string.Empty;
    public int PopUpExpiration { get; set; }

    protected PopUpInputBase(InterfaceType type) => Type = type;
}
