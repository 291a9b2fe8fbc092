/*
 * Popup interface kinds. None comes last, so the zero default is PIN.
 */
namespace CalleNix.Domain.Models;

public enum InterfaceType
{
    PIN,
    Auth, // user pass
    Alert,
    Error,
    ChargeBack,
    Contingency,
    ConnectionTest,
    UploadFeedback,
    None
}
