/*
 * Declares OfflinePrinterException, a member-less Exception subclass with the standard four
 * constructors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class OfflinePrinterException : Exception
{
    public OfflinePrinterException()
    {
    }

    public OfflinePrinterException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Carries a causing exception so the original failure and its stack trace stay visible.
    /// </summary>
    public OfflinePrinterException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected OfflinePrinterException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
