/*
 * Declares insertion of a security tag into a named file, returning a boolean.
 */
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Features.Policies.Conversion;

public interface ISecurityLib
{
    /// <summary>
    /// Four int and four bool parameters are positional, so the arguments must be passed in exactly
    /// this order.
    /// </summary>
    bool InsertSecurity(string filename, string securityTag, SecPosition nsecPosition, int fontSize,
  bool editInPlace, int multiup, bool duplex, LanguageType fileType, bool removeWhitespaceEnabled,
  int tagBorderOffset, int xlsInsertionMode, bool insertOnBlankPage);
}
