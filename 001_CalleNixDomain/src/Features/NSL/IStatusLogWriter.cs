using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NSL;

/// <summary>
/// Defines a Status Log Writer.
/// </summary>
public interface IStatusLogWriter
{
    /// <summary>
    /// Write status log logic.
    /// </summary>
    void Write(StatusLogRoot statusLog);
}
