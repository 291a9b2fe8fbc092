/*
 * Declares setting a job's status either by job id alone or through a printer handle that is
 * already open.
 */
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Domain.ExternalServices.WinSpool;

public interface IWinJobSetter
{
    void SetStatus(uint jobId, JOB_CONTROL status);

    void SetStatus(SafeHPRINTER hPrinter, uint jobId, JOB_CONTROL status);
}
