/*
 * Parser outcome states, with STATE_OK as zero and the default.
 */
namespace CalleNix.Domain.Models.ParserModels;

public enum ParserState
{
    STATE_OK,
    STATE_TIME_OUT,
    STATE_ERROR_UNKNOWN,
    STATE_ERROR_IN_TAGS
}
