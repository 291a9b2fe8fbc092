/*
 * Declares AuthenticationException, an Exception subclass adding no members, with the usual
 * constructors and excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class AuthenticationException : Exception
{
    public AuthenticationException()
    {
    }

    public AuthenticationException(string message)
        : base(message)
    {
    }

    public AuthenticationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Serialization constructor matching [Serializable]; it only passes data to the base.
    /// </summary>
    protected AuthenticationException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
