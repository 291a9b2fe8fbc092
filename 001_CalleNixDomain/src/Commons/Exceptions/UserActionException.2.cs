/*
 * Declares UserActionException, an Exception subclass that adds no data, so only its type
 * separates it from other exceptions in handlers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class UserActionException : Exception
{
    public UserActionException()
    {
    }

    public UserActionException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Wraps an underlying error as InnerException.
    /// </summary>
    public UserActionException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected UserActionException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
