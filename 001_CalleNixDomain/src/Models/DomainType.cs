/*
 * Domain kinds numbered from one, so a default zero matches no member.
 */
namespace CalleNix.Domain.Models;

public enum DomainType
{
    Local = 1,
    Network = 2,
    Internal = 3
}
