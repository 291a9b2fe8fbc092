/*
 * Popup steps are numbered 0 to 5 implicitly, and ConnectionTest is pinned at 6.
 */
namespace CalleNix.Domain.Models;
public enum PopUpStep
{
    Authentication,
    Finality,
    AlertAndConversion,
    Chargeback,
    LocalSecurePrint,
    Contingency,
    ConnectionTest=6,
}
