/*
 * Exception that can carry the ParserState at the point of failure, alongside the usual message
 * and inner-exception overloads. It is serializable and excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Commons.Exceptions
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class ParserException : Exception
    {
        public ParserException() : base()
        {
        }

        public ParserException(ParserState parserState) : base()
        {
            ParserState = parserState;
        }

        public ParserException(string message) : base(message)
        {
        }

        public ParserException(ParserState parserState, string message) : base(message)
        {
            ParserState = parserState;
        }

        public ParserException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ParserException(ParserState parserState, string message, Exception innerException) : base(message, innerException)
        {
            ParserState = parserState;
        }

        protected ParserException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Left at its default by the overloads without a parserState argument. It is also left at
        /// its default by the serialization constructor, which does not restore it.
        /// </summary>
        public ParserState ParserState { get; }
    }
}
