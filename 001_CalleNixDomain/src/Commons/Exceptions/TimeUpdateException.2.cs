/*
 * Declares TimeUpdateException, a plain Exception subclass with the message, inner-exception and
 * serialization constructors and nothing else.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class TimeUpdateException : Exception
{
    public TimeUpdateException()
    {
    }

    public TimeUpdateException(string message)
        : base(message)
    {
    }

    public TimeUpdateException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Only forwards serialized data to the base constructor.
    /// </summary>
    protected TimeUpdateException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
