/*
 * Reports whether a printer driver with the given name exists.
 */
namespace CalleNix.Domain.Commons;

public interface IDriverValidator
{
    bool Exists(string driverName);
}
