/*
 * Declares saving a print job's spool into a destination folder chosen by the caller.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

public interface ISaveSpool
{
    void SaveJob(PrintJob job, string destFolder);
}
