/*
 * Declares OfflineLocalSecurePrintException, an Exception subclass with no added members, so any
 * detail travels only in its message or inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class OfflineLocalSecurePrintException : Exception
{
    public OfflineLocalSecurePrintException()
    {
    }

    public OfflineLocalSecurePrintException(string message)
        : base(message)
    {
    }

    public OfflineLocalSecurePrintException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Deserialization constructor required by the serialization pattern that [Serializable]
    /// follows.
    /// </summary>
    protected OfflineLocalSecurePrintException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
