/*
 * Removes control characters such as tabs and newlines; null or empty input gives an empty string.
 */
namespace CalleNix.Domain.Commons;

public static class TextSanitizer
{
    public static string RemoveControlChars(string input) =>
        string.IsNullOrEmpty(input)
            ? string.Empty
            : new string(input.Where(ch => !char.IsControl(ch)).ToArray());
}
