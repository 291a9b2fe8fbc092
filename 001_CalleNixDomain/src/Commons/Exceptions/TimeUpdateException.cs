/*
 * Exception type with only the standard Exception constructors, including the serialization one,
 * and no members of its own. It is excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class TimeUpdateException : Exception
    {
        public TimeUpdateException() : base()
        {
        }

        public TimeUpdateException(string message) : base(message)
        {
        }

        public TimeUpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected TimeUpdateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
