/*
 * Icon kinds for alert messages; Notify is the zero default.
 */
namespace CalleNix.Domain.Models;

public enum AlertMessageIcon
{
    Notify,
    Warning,
    Block,
    Confirmation,
}
