/*
 * Kinds of quota value, with None as the zero default.
 */
namespace CalleNix.Domain.Models;

public enum QuotaValueType
{
    None,
    Page,
    PagesMonoColor,
    Cost,
}
