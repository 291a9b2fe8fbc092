namespace CalleNix.Domain.Models;

#nullable disable

/// <summary>
/// Fields shared by every pop-up request; Type tells the pop-up program which dialog to show.
/// </summary>
public abstract class PopUpInputBase
{
    public InterfaceType Type { get; set; }

    protected PopUpInputBase(InterfaceType type) => Type = type;
}
