/*
 * Declares SettingsException, an Exception subclass with no added members, serializable and
 * excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class SettingsException : Exception
{
    public SettingsException()
    {
    }

    public SettingsException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Keeps the failure that caused it as InnerException.
    /// </summary>
    public SettingsException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected SettingsException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
