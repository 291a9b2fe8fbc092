/*
 * Declares DatabaseConfigurationException, a plain Exception subclass with the four standard
 * constructors and no added members.
 */
using System;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
public class DatabaseConfigurationException : Exception
{
    public DatabaseConfigurationException()
    {
    }

    public DatabaseConfigurationException(string message)
        : base(message)
    {
    }

    public DatabaseConfigurationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Used when deserializing; the base restores message, stack trace and inner exception.
    /// </summary>
    protected DatabaseConfigurationException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
