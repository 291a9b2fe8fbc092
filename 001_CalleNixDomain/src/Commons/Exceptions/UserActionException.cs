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
    public class UserActionException : Exception
    {
        public UserActionException() : base()
        {
        }

        public UserActionException(string message) : base(message)
        {
        }

        public UserActionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected UserActionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
