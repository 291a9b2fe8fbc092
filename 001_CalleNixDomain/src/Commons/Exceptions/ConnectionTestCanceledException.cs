using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions
{
    /// <summary>
    /// Not derived from OperationCanceledException, so cancellation handlers, including
    /// TorrelioBackgroundService's TaskCanceledException catch, do not treat it as cancellation.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "This class only has constructors")]
    public class ConnectionTestCanceledException : Exception
    {
        public ConnectionTestCanceledException() { }
        public ConnectionTestCanceledException(string message) : base(message) { }
        public ConnectionTestCanceledException(string message, Exception innerException) : base(message, innerException) { }
        protected ConnectionTestCanceledException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
