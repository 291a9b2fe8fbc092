namespace CalleNix.Domain.Commons;

public static class WildcardMatcher
{
    /// <summary>
    /// Matching is case-insensitive and must cover the whole text. '*' matches any run of
    /// characters and '?' matches exactly one. For example, "Print*-?" matches "printer-A" but not
    /// "printer-AB". Empty text or an empty pattern always returns false, so "*" does not match "".
    /// </summary>
    public static bool IsMatch(string text, string pattern)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(pattern))
            return false;

        text = text.ToLowerInvariant();
        pattern = pattern.ToLowerInvariant();

        return IsMatchRecursive(text, pattern, 0, 0);
    }

    /// <summary>
    /// This is plain backtracking without memoization, so patterns with several '*' can take
    /// exponential time on long text, and recursion depth grows with the text length.
    /// </summary>
    private static bool IsMatchRecursive(string text, string pattern, int textIndex, int patternIndex)
    {
        if (patternIndex == pattern.Length)
            return textIndex == text.Length;

        if (textIndex == text.Length)
        {
            // If we've reached the end of the text, the pattern can only match if it consists entirely of '*'.
            for (var i = patternIndex; i < pattern.Length; i++)
                if (pattern[i] != '*')
                    return false;

            return true;
        }

        switch (pattern[patternIndex])
        {
            case '*':
                // Skip consecutive '*' characters
                while (patternIndex + 1 < pattern.Length && pattern[patternIndex + 1] == '*')
                    patternIndex++;

                // Case 1: '*' matches zero characters
                // Case 2: '*' matches one or more characters
                return IsMatchRecursive(text, pattern, textIndex, patternIndex + 1) ||
                       IsMatchRecursive(text, pattern, textIndex + 1, patternIndex);
            default:
                // '?' matches any character, so we can recursively try to match the rest of the pattern
                // Simple character match, recursively try to match the rest of the string and the rest of the pattern
                return (pattern[patternIndex] == '?' || pattern[patternIndex] == text[textIndex]) &&
                       IsMatchRecursive(text, pattern, textIndex + 1, patternIndex + 1);
        }
        
    }
}
