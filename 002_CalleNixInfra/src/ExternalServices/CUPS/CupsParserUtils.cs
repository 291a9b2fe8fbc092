/*
 * Static helpers that turn CUPS option text into key/value tuples and map generic option names and
 * values to duplex, resolution and paper size. Matching uses plain, case-sensitive substring or
 * equality checks on text that has already been lower-cased, and most mappers return a fixed
 * default when nothing matches.
 */
using System.Text.RegularExpressions;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Infra.ExternalServices.CUPS;

public static class CupsParserUtils
{
    /// <summary>
    /// Checks run in order and the first substring hit wins, so 'iso_a5_148x210mm' gives A5; a
    /// value with none of the listed names falls back to A4.
    /// </summary>
    public static PaperKind GetGenericPageSize(string value)
    {
        if (value.Contains("a4"))
        {
            return PaperKind.A4;
        }
        if (value.Contains("a3"))
        {
            return PaperKind.A3;
        }
        if (value.Contains("a5"))
        {
            return PaperKind.A5;
        }
        if (value.Contains("letter"))
        {
            return PaperKind.Letter;
        }
        if (value.Contains("legal"))
        {
            return PaperKind.Legal;
        }
        if (value.Contains("b5"))
        {
            return PaperKind.B5;
        }
        if (value.Contains("executive"))
        {
            return PaperKind.Executive;
        }
        if (value.Contains("envmonarch"))
        {
            return PaperKind.EnvelopeMonarch;
        }
        if (value.Contains("envdl"))
        {
            return PaperKind.EnvelopeDL;
        }
        if (value.Contains("envc5"))
        {
            return PaperKind.EnvelopeC5;
        }
        if (value.Contains("a6"))
        {
            return PaperKind.A6;
        }
        return PaperKind.A4;
    }

    public static bool ContainsGenericPageSizeKey(string[] keys)
    {
        return keys.Any(k => IsGenericPageSizeKey(k));
    }

    public static bool IsGenericDuplexKey(string key)
    {
        return key == "duplex" || key == "2-sided printing" || key == "double-sided printing" || key == "sides";
    }
    public static bool IsGenericDpiKey(string key)
    {
        return key == "resolution";
    }
    public static bool IsGenericPageSizeKey(string key)
    {
        return key.Contains("pagesize") || key.Contains("media size") || key == "media";
    }
    public static bool IsGenericDuplexEnabled(string value)
    {
        return value.Contains("true") || value.Contains("two")
            || value.Contains("duplex") || value.StartsWith("on");
    }

    /// <summary>
    /// '600x600dpi' yields 600 and an unmatched value such as '72dpi' yields 150. '300' is tested
    /// first, so a value holding both 300 and 600 gives 300.
    /// </summary>
    public static int GetGenericDpi(string value)
    {
        if (value.Contains("300"))
        {
            return 300;
        }
        if (value.Contains("600"))
        {
            return 600;
        }
        if (value.Contains("1200"))
        {
            return 1200;
        }
        return 150;
    }

    /// <summary>
    /// Splits on single spaces, lower-cases each token and keeps the first two '=' pieces:
    /// 'Sides=two-sided' gives ('sides', 'two-sided'), 'a=b=c' gives ('a', 'b'), and tokens without
    /// '=' are dropped.
    /// </summary>
    public static List<Tuple<string, string>> ParseAdditionalOptions(string input)
    {
        List<Tuple<string, string>> results = new();
        foreach (var optionValue in input.Split(" "))
        {
            var keyValuePair = optionValue.ToLower().Split("=");
            if (keyValuePair.Length >= 2)
                results.Add(new Tuple<string, string>(keyValuePair[0], keyValuePair[1]));
        }
        return results;
    }

    /// <summary>
    /// Reads lines shaped like 'PageSize/Media Size: Letter *A4'. The text before the first colon
    /// is split on '/' into keys and the starred choice becomes the value, giving (['pagesize',
    /// 'media size'], 'a4').
    /// </summary>
    public static List<Tuple<string[], string>> ParsePrinterOptions(string input)
    {
        List<Tuple<string[], string>> results = new();
        foreach (var optionValue in input.Split("\n"))
        {
            var keyValuePair = optionValue.ToLower().Split(":");
            if (keyValuePair.Length >= 2)
            {
                var keys = keyValuePair[0].Split("/");
                var value = GetValuePart(keyValuePair);
                results.Add(new Tuple<string[], string>(keys, value));
            }
        }
        return results;
    }

    public static string GetValuePart(string[] keyValue)
    {
        // Returns an empty string when no choice is starred.
        return keyValue[1].Split(" ").Where(v => v.StartsWith('*')).FirstOrDefault(string.Empty).Replace("*", "");
    }

    /// <summary>
    /// Returns the index of the first double quote on the matched line, or 0 when a newline or the
    /// end of the text comes first.
    /// </summary>
    public static int GetKeySearchOffset(Match match, string ppdContent)
    {
        for (var i = match.Captures[0].Index; i < ppdContent.Length; i++)
        {
            if (ppdContent[i] == '\n')
                return 0;
            if (ppdContent[i] == '"')
                return i;
        }
        return 0;
    }
}
