/*
 * Holds the title, message and title-visibility flag for the error pop-up; all three are required
 * at creation.
 */
namespace CalleNix.Domain.Models;

#nullable disable

public class ErrorPopupInput : PopUpInputBase
{
    public required string ErrorTitle {get;set;}
    public required string ErrorMessage {get;set;}
    public required bool ShowTitle {get;set;}
    public ErrorPopupInput() : base(InterfaceType.Error) {}

}
