/*
 * Reports every driver name as existing without checking anything.
 */
using CalleNix.Domain.Commons;

namespace CalleNix.Infra.ExternalServices.CUPS;

/// <inheritdoc />
public class CupsDriverValidator: IDriverValidator
{
    /// <inheritdoc />
    public bool Exists(string driverName)
    {
        return true;
    }
}
