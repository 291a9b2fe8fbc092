/*
 * Changes a job's network port to a new address and returns an IDisposable tied to that change.
 */
using System;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons
{
    public interface INetworkPortFix
    {
        IDisposable FixNetworkPort(PrintJob job, string newAddress);
    }
}
