/*
 * Declares ConnectionTestCanceledException, which derives from Exception rather than
 * OperationCanceledException, so catch blocks for cancellation do not catch it.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class ConnectionTestCanceledException : Exception
{
    public ConnectionTestCanceledException()
    {
    }

    public ConnectionTestCanceledException(string message)
        : base(message)
    {
    }

    public ConnectionTestCanceledException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Restores message and inner exception through the base serialization constructor.
    /// </summary>
    protected ConnectionTestCanceledException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
