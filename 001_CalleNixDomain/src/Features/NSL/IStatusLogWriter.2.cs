/*
 * Declares synchronous writing of one StatusLogRoot, with no return value.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NSL;

public interface IStatusLogWriter
{
    void Write(StatusLogRoot statusLog);
}
