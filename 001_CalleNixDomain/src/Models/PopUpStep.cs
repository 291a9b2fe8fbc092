/*
 * Pop-up step numbers, set explicitly so reordering members keeps each step's value.
 */
namespace CalleNix.Domain.Models;

/// <summary>
/// Popup steps number.
/// </summary>
public enum PopUpStep
{
    Authentication = 0,
    Finality = 1,
    AlertAndConversion = 2,
    Chargeback = 3,
    LocalSecurePrint = 4,
    Contingency = 5,    
    ConnectionTest = 6
}
