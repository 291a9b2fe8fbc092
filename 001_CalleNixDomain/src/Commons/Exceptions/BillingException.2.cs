/*
 * Declares BillingException, a member-less Exception subclass with the standard message,
 * inner-exception and serialization constructors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class BillingException : Exception
{
    public BillingException()
    {
    }

    public BillingException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Keeps the causing exception as InnerException so callers can wrap a lower-level failure.
    /// </summary>
    public BillingException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected BillingException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
