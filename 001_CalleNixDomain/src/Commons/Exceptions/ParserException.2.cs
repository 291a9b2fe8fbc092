/*
 * Declares ParserException, which can carry a ParserState alongside the usual message and inner
 * exception.
 */
using CalleNix.Domain.Models.ParserModels;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class ParserException : Exception
{
    public ParserException()
    {
    }

    /// <summary>
    /// Leaves the message at the base default while still recording the parser state.
    /// </summary>
    public ParserException(ParserState parserState)
    {
        ParserState = parserState;
    }

    public ParserException(string message)
        : base(message)
    {
    }

    public ParserException(ParserState parserState, string message)
        : base(message)
    {
        ParserState = parserState;
    }

    public ParserException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public ParserException(ParserState parserState, string message, Exception innerException)
        : base(message, innerException)
    {
        ParserState = parserState;
    }

    protected ParserException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    /// <summary>
    /// Get-only and set only by the constructors taking a state; the others, the serialization one
    /// included, leave it at its default.
    /// </summary>
    public ParserState ParserState { get; }
}
