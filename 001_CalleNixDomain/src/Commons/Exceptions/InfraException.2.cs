/*
 * Declares InfraException in a block-scoped namespace: an Exception subclass with no added
 * members, marked serializable and excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class InfraException : Exception
    {
        public InfraException()
        {
        }

        public InfraException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Chains the original error as InnerException, keeping its stack trace.
        /// </summary>
        public InfraException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InfraException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
