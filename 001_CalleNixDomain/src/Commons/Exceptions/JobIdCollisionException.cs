/*
 * Declares JobIdCollisionException, an Exception subclass with no members of its own, serializable
 * and excluded from coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class JobIdCollisionException : Exception
{
    public JobIdCollisionException()
    {
    }

    public JobIdCollisionException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Lets a caller keep the lower-level error as InnerException when rethrowing.
    /// </summary>
    public JobIdCollisionException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected JobIdCollisionException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
