/*
 * Declares DatabaseOperationException, an Exception subclass adding no state, so only its type
 * distinguishes it from other failures in catch blocks.
 */
using System;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
public class DatabaseOperationException : Exception
{
    public DatabaseOperationException()
    {
    }

    public DatabaseOperationException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Wraps the underlying error as InnerException.
    /// </summary>
    public DatabaseOperationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected DatabaseOperationException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
