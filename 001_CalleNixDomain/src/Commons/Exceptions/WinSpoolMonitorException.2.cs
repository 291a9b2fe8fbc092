/*
 * Declares WinSpoolMonitorException, a plain Exception subclass with the standard four
 * constructors, marked serializable and excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class WinSpoolMonitorException : Exception
{
    public WinSpoolMonitorException()
    {
    }

    public WinSpoolMonitorException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Keeps the original error as InnerException when rethrown.
    /// </summary>
    public WinSpoolMonitorException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected WinSpoolMonitorException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
