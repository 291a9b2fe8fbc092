/*
 * Marker exception whose type is its only difference from Exception. Every constructor forwards
 * its arguments unchanged to the matching base constructor, the protected serialization
 * constructor included.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "This class only has constructors")]
    public class InfraException : Exception
    {
        public InfraException() { }
        public InfraException(string message) : base(message) { }
        public InfraException(string message, Exception innerException) : base(message, innerException) { }
        protected InfraException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
