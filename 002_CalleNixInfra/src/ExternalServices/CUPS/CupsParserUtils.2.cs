/*
 * Turns CUPS option text into generic settings: paper size, duplex and resolution are recognised
 * by keyword checks on keys and values, and two parsers split option text into key/value tuples.
 * The checks are case-sensitive substring or equality tests, so they rely on the lowercase output
 * of the parsers. ParseAdditionalOptions handles space-separated key=value text, while
 * ParsePrinterOptions handles one option per line with slash-separated key aliases and a starred
 * current value.
 */
using CalleNix.Domain.Models.ParserModels;
using System.Text.RegularExpressions;

namespace CalleNix.Infra.ExternalServices.CUPS;

public static class CupsParserUtils
{
    /// <summary>
    /// The first matching substring wins, in the order written, and anything unrecognised falls
    /// back to A4; iso_a5_148x210mm gives A5 and an empty string gives A4.
    /// </summary>
    public static PaperKind GetGenericPageSize(string value)
    {
        if (value.Contains("a4"))
        {
            return PaperKind.A4;
        }
        else if (value.Contains("a3"))
        {
            return PaperKind.A3;
        }
        else if (value.Contains("a5"))
        {
            return PaperKind.A5;
        }
        else if (value.Contains("letter"))
        {
            return PaperKind.Letter;
        }
        else if (value.Contains("legal"))
        {
            return PaperKind.Legal;
        }
        else if (value.Contains("b5"))
        {
            return PaperKind.B5;
        }
        else if (value.Contains("executive"))
        {
            return PaperKind.Executive;
        }
        else if (value.Contains("envmonarch"))
        {
            return PaperKind.MonarchEnvelope;
        }
        else if (value.Contains("envdl"))
        {
            return PaperKind.DLEnvelope;
        }
        else if (value.Contains("envc5"))
        {
            return PaperKind.C5Envelope;
        }
        else if (value.Contains("a6"))
        {
            return PaperKind.A6;
        }
        else
        {
            return PaperKind.A4;
        }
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

    /// <summary>
    /// two-sided-long-edge and on count as enabled; one-sided and off do not.
    /// </summary>
    public static bool IsGenericDuplexEnabled(string value)
    {
        return value.Contains("true") || value.Contains("two") || value.Contains("duplex") || value.StartsWith("on");
    }

    /// <summary>
    /// Checked in the order 300, 600, 1200 with 150 as the fallback; 600x600dpi gives 600.
    /// </summary>
    public static int GetGenericDpi(string value)
    {
        if (value.Contains("300"))
        {
            return 300;
        }
        else if (value.Contains("600"))
        {
            return 600;
        }
        else if (value.Contains("1200"))
        {
            return 1200;
        }
        else
        {
            return 150;
        }
    }

    /// <summary>
    /// Tokens are split on single spaces and lowercased; tokens without = are skipped, a=b=c keeps
    /// only (a, b), and empty input gives an empty list.
    /// </summary>
    public static List<Tuple<string, string>> ParseAdditionalOptions(string input)
    {
        List<Tuple<string, string>> parsedOptions = new List<Tuple<string, string>>();


        var split = input.Split(" ");
        foreach (var s in split)
        {
            var keyValue = s.ToLower().Split("=");
            if (keyValue.Length >= 2)
            {
                parsedOptions.Add(new Tuple<string, string>(keyValue[0], keyValue[1]));
            }
        }

        return parsedOptions;
    }

    /// <summary>
    /// For the line PageSize/Media Size: Letter *A4 Legal the keys are pagesize and media size and
    /// the value is a4; lines without a colon are skipped.
    /// </summary>
    public static List<Tuple<string[], string>> ParsePrinterOptions(string input)
    {
        List<Tuple<string[], string>> parsedOptions = new List<Tuple<string[], string>>();

        var split = input.Split("\n");
        foreach (var s in split)
        {
            var keyValue = s.ToLower().Split(":");
            if (keyValue.Length >= 2)
            {
                var keys = keyValue[0].Split("/");
                var value = GetValuePart(keyValue);
                parsedOptions.Add(new Tuple<string[], string>(keys, value));
            }
        }

        return parsedOptions;
    }

    /// <summary>
    /// Takes the first starred token of the text after the first colon and strips the star, or
    /// returns an empty string when no token is starred.
    /// </summary>
    public static string GetValuePart(string[] keyValue)
    {
        return keyValue[1].Split(" ").Where(v => v.StartsWith('*')).FirstOrDefault(string.Empty).Replace("*", "");
    }

    /// <summary>
    /// Scans from the start of the match to the end of its line and returns the index of the first
    /// double quote; 0 means a newline or the end of the content came first.
    /// </summary>
    public static int GetKeySearchOffset(Match match, string ppdContent)
    {
        for (var i = match.Captures[0].Index; i < ppdContent.Length; i++)
        {
            if (ppdContent[i] == '\n')
            {
                return 0;
            }
            else if (ppdContent[i] == '"')
            {
                return i;
            }
        }

        return 0;
    }
}
