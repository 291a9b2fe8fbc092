/*
 * Declares VirtualQueuesUploadException; VirtualQueuesValidator.ValidatePrintFile throws it for a
 * missing, empty or wrongly typed upload.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class VirtualQueuesUploadException : Exception
{
    public VirtualQueuesUploadException()
    {
    }

    /// <summary>
    /// Those validator messages arrive through this constructor.
    /// </summary>
    public VirtualQueuesUploadException(string message)
        : base(message)
    {
    }

    public VirtualQueuesUploadException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected VirtualQueuesUploadException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
