/*
 * Exception type with the four standard Exception constructors written on single lines and no
 * members of its own. It is excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class UserCanceledException : Exception
    {
        public UserCanceledException() { } 
        protected UserCanceledException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public UserCanceledException(string message) : base(message) { }
        public UserCanceledException(string message, Exception innerException) : base(message, innerException) { }
    }
}
