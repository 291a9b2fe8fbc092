/*
 * Declares VirtualQueueNotFoundException, an Exception subclass with no members of its own, so
 * handlers for other not-found exceptions do not catch it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class VirtualQueueNotFoundException : Exception
{
    public VirtualQueueNotFoundException()
    {
    }

    /// <summary>
    /// The message is the only detail passed on.
    /// </summary>
    public VirtualQueueNotFoundException(string message)
        : base(message)
    {
    }

    public VirtualQueueNotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected VirtualQueueNotFoundException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
