/*
 * Declares one Write operation that takes a built PrintLogRoot.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NPL;

public interface IPrintLogWriter
{
    void Write(PrintLogRoot printLog);
}
