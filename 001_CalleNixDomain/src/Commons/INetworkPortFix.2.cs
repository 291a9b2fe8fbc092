/*
 * Points a job's network port at a new address and returns an IDisposable handle.
 */
namespace CalleNix.Domain.Commons;

using CalleNix.Domain.Models;

public interface INetworkPortFix
{
    IDisposable FixNetworkPort(PrintJob job, string newAddress);
}
