/*
 * Eco toner result codes with fixed values. 0 means success, and 1 through 8 name the failure
 * cases and the disabled state, so a raw integer casts straight to a name.
 */
namespace CalleNix.Domain.Models;

public enum EcoTonerErrorCode
{
    ECO_TONER_SUCCESS = 0,
    ECO_TONER_INCORRECT_PARAMETER = 1,
    ECO_TONER_ERROR_CREATE_WORK_FILE = 2,
    ECO_TONER_ERROR_COPY_FILE = 3,
    ECO_TONER_ERROR_PROCESSING = 4,
    ECO_TONER_TIMEOUT = 5,
    ECO_TONER_INCOMPATIBLE_SPOOL_LANGUAGE = 6,
    ECO_TONER_ERROR_UNKNOWN = 7,
    ECO_TONER_DISABLED = 8,
}
