using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Features.Policies.Conversion;

/// <summary>
/// Security Lib Methods.
/// </summary>
public interface ISecurityLib
{
    /// <summary>
    /// Inserts security.
    /// </summary>
    /// <param name="filename">The filename.</param>
    /// <param name="securityTag">The security tag.</param>
    /// <param name="nsecPosition">The position.</param>
    /// <param name="fontSize">The font size.</param>
    /// <param name="editInPlace">The edit in place.</param>
    /// <param name="multiup">The multiup.</param>
    /// <param name="duplex">The duplex.</param>
    /// <param name="removeWhitespaceEnabled">if set to <c>true</c> [remove whitespace enabled].</param>
    /// <param name="tagBorderOffset">The tag border offset.</param>
    /// <param name="xlsInsertionMode">The XLS insertion mode.</param>
    /// <param name="insertOnBlankPage">if set to <c>true</c> [insert on blank page].</param>
    /// <returns></returns>
    bool InsertSecurity(string filename, string securityTag, SecPosition nsecPosition, int fontSize,
        bool editInPlace, int multiup, bool duplex, LanguageType fileType, bool removeWhitespaceEnabled,
        int tagBorderOffset, int xlsInsertionMode, bool insertOnBlankPage);
}
