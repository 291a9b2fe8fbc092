/*
 * Declares UserCanceledException; JobContextBuilder throws it when a virtual-queue job it finds
 * has IsIgnored set to true.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class UserCanceledException : Exception
{
    public UserCanceledException()
    {
    }

    /// <summary>
    /// Forwards serialized data to the base; declaration order has no effect on overload choice.
    /// </summary>
    protected UserCanceledException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    public UserCanceledException(string message)
        : base(message)
    {
    }

    public UserCanceledException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
