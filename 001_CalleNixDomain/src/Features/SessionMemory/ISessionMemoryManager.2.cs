/*
 * Declares a check of whether session memory applies to a given print job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.SessionMemory;

public interface ISessionMemoryManager
{
    bool IsEnabledFor(PrintJob job);
}
