/*
 * Declares JobProcessException; JobContextBuilder.WithPrinterInfo throws it when the printer is
 * still missing from the cache after its retries.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class JobProcessException : Exception
{
    public JobProcessException()
    {
    }

    /// <summary>
    /// The message is the only detail it carries.
    /// </summary>
    public JobProcessException(string message)
        : base(message)
    {
    }

    public JobProcessException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected JobProcessException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
