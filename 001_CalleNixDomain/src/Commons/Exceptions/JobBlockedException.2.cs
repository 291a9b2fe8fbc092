/*
 * Declares JobBlockedException, a plain Exception subclass; catch blocks tell it apart only by
 * type, as it adds no data.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class JobBlockedException : Exception
{
    public JobBlockedException()
    {
    }

    public JobBlockedException(string message)
        : base(message)
    {
    }

    public JobBlockedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Serialization constructor for the [Serializable] attribute.
    /// </summary>
    protected JobBlockedException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
