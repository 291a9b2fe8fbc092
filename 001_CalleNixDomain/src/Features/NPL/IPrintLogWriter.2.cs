/*
 * Declares synchronous writing of one PrintLogRoot, with no return value.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NPL;

public interface IPrintLogWriter
{
    void Write(PrintLogRoot printLog);
}
