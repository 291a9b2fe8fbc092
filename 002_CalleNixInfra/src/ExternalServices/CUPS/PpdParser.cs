/*
 * Reads a queue's PPD file from /etc/cups/ppd/<queue>.ppd and fills in the printer's driver name
 * and CupsQueueSettings. Parse first records the driver name and the color capability. It then
 * walks every option entry of the form *Key Option/Label: "value" and collects grayscale, DPI and
 * duplex choices, with the key and option text needed to request each. After the walk it appends
 * generic ColorModel and Duplex choices, derives the default color, duplex and DPI from the
 * *Default lines, and asks lpoptions for the default page size. A missing file leaves the printer
 * untouched; an exception is logged and keeps whatever was set so far.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalleNix.Infra.ExternalServices.CUPS;

public partial class PpdParser(IFileSystem fs, IFile file, IUnixProcessCaller unixProcessCaller) : IPpdParser
{
    private const string PpdPath = "/etc/cups/ppd/";
    /// <summary>
    /// Instance copies of the source-generated patterns; the default-setting patterns are built per
    /// call instead because they embed an option key.
    /// </summary>
    private readonly Regex keyRx = KeyRegex();
    private readonly Regex valueRx = ValueRegex();
    private readonly Regex colorDeviceRx = ColorRegex();
    private readonly Regex colspDeviceRx = ColorSpaceRegex();
    private readonly Regex modelRx = ModelRegex();
    private readonly Regex nicknameRx = NicknameRegex();
    private readonly Regex duplexRx = DuplexRegex();

    public PrinterInfo Parse(PrinterInfo printerInfo)
    {
        var fileName = Path.Combine(PpdPath, $"{printerInfo.PrinterName}.ppd");
        
        try
        {
            if (!fs.FileExists(fileName))
            {
                return printerInfo;
            }

            var ppdContent = file.ReadAllText(fileName);
            printerInfo.Driver = GetDriverName(ppdContent);
            printerInfo.CupsQueueSettings = new CupsLocalQueueSettings
            {
                IsColorDevice = IsColorDevice(ppdContent),
                IsColorByDefault = IsColorByDefault(ppdContent)
            };

            // For `*ColorModel Gray/Grayscale: "<</cupsColorSpace 3>>setpagedevice"`, group 1 is
            // "ColorModel", group 2 is "Gray/Grayscale", and the value is the first double-quoted
            // text found from the offset. A line such as `*OpenUI *ColorModel/Color Mode: PickOne`
            // yields key "OpenUI" and is skipped below.
            foreach (Match match in keyRx.Matches(ppdContent))
            {
                var offset = CupsParserUtils.GetKeySearchOffset(match, ppdContent);
                // An offset of 0 is treated as nowhere to search, and the entry is skipped.
                if (offset == 0) continue;

                var valueRegResult = valueRx.Match(ppdContent, offset);
                if (!valueRegResult.Success) continue;

                var key = match.Groups[1].ToString();
                if (key.Contains("OpenUI")) continue;
                var options = match.Groups[2].ToString();
                var value = valueRegResult.ToString();

                // The three loaders test each entry independently, so one entry can land in more
                // than one list.
                LoadGrayscaleOptions(printerInfo, key, value, options);
                LoadDpiSettings(printerInfo, key, value, options);
                LoadDuplexOptions(printerInfo, key, value, options);
            }

            // Order matters: the generic choices are appended before the default parsers run, so a
            // *DefaultColorModel or *DefaultDuplex line is also checked against them.
            AddGenericConversionCommands(printerInfo);
            ParseDefaultColorSetting(printerInfo,ppdContent);
            ParseDefaultDuplexSetting(printerInfo, ppdContent);
            ParseDefaultDpi(printerInfo, ppdContent);
            ParseDefaultPageSize(printerInfo);
        }
        catch (Exception e)
        {
            Log.Error("Error parsing ppd file {0}: {1}", fileName, e);
        }

        return printerInfo;
    }

    /// <summary>
    /// A missing *ColorDevice line counts as color; only a value containing "false" or "off", in
    /// any case, marks the device as monochrome.
    /// </summary>
    private bool IsColorDevice(string ppdContent)
    {
        var colorDevice = colorDeviceRx.Match(ppdContent);
        if (colorDevice.Success)
        {
            var value = colorDevice.Groups[1].ToString().ToLower();
            if (value.Contains("false") || value.Contains("off")) return false;
        }

        return true;
    }

    /// <summary>
    /// Seeds IsColorByDefault from *DefaultColorSpace: an absent line or a color space counts as
    /// color, while a value containing gray, bw, black or white counts as monochrome.
    /// ParseDefaultColorSetting can later set it to false but never back to true.
    /// </summary>
    private bool IsColorByDefault(string ppdContent)
    {
        var colorDevice = colspDeviceRx.Match(ppdContent);
        if (colorDevice.Success)
        {
            var value = colorDevice.Groups[1].ToString().ToLower();
            if (value.Contains("gray") || value.Contains("bw") || value.Contains("black") || value.Contains("white")) return false;
        }

        return true;
    }
    
    /// <summary>
    /// Prefers *NickName and falls back to *ModelName, stripping quotes from the rest of that line;
    /// with neither present the fixed label is returned.
    /// </summary>
    private string GetDriverName(string ppdContent)
    {
        var result = nicknameRx.Match(ppdContent);
        if (!result.Success)
        {
            result = modelRx.Match(ppdContent);
        }
        if (result.Success)
        {
            return result.Groups[1].ToString().Replace("\"", "").Replace("'", "");
        }

        return "Driverless CUPS Printing";
    }

    /// <summary>
    /// Keeps an entry only if it is not an ignored grayscale key and it mentions gray (in the value
    /// as case-sensitive "Gray", or in the options in any case). It must also carry a command:
    /// setpagedevice, PJL or ColorModel in the value, or ColorModel in the key. The ColorModel
    /// example above stores keys "colormodel", options "gray/grayscale" and conversion commands
    /// "ColorModel" and "Gray", each taken from the text before any '/' with whitespace removed.
    /// </summary>
    private static void LoadGrayscaleOptions(PrinterInfo printerInfo, string key, string value, string options)
    {
        if (IsIgnoredGrayscaleSetting(key, value)) return;
        if (!value.Contains("Gray") && !options.Contains("gray", StringComparison.InvariantCultureIgnoreCase)) return;
        if (!value.Contains("setpagedevice") && !value.Contains("PJL") && !value.Contains("ColorModel") &&
            !key.Contains("ColorModel")) return;
        printerInfo.CupsQueueSettings.GrayscaleOptions.Add(new CupsQueueSettings
        {
            Keys = key.ToLower(),
            Options = options.ToLower(),
            ConversionKeyCommand = WhitespaceRegex().Replace(key.Split("/")[0], ""),
            ConversionValueCommand = WhitespaceRegex().Replace(options.Split("/")[0], "")
        });
    }

    private static bool IsIgnoredGrayscaleSetting(string key, string value)
    {
        return key.Contains("gbtn", StringComparison.InvariantCultureIgnoreCase) ||
               key.Contains("GrayscaleMode", StringComparison.InvariantCultureIgnoreCase) ||
               value.Contains("GrayscaleMode", StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Takes an entry only if its value both uses setpagedevice and sets /Duplex True in any case,
    /// e.g. option "DuplexNoTumble/Long Edge" with value "&lt;&lt;/Duplex true/Tumble
    /// false&gt;&gt;setpagedevice".
    /// </summary>
    private void LoadDuplexOptions(PrinterInfo printerInfo, string key, string value, string options)
    {
        // Only value with 'setpagedevice' is required as config command
        if (!value.Contains("setpagedevice")) return;

        var duplexVal = duplexRx.Match(value);
        if (!duplexVal.Success) return;

        printerInfo.CupsQueueSettings.DuplexOptions.Add(new CupsQueueSettings
        {
            Keys = key.ToLower(),
            Options = options.ToLower(),
            ConversionKeyCommand = WhitespaceRegex().Replace(key.Split("/")[0], ""),
            ConversionValueCommand = WhitespaceRegex().Replace(options.Split("/")[0], "")
        });
    }


    /// <summary>
    /// Checks the resolution pairs in the order 150, 300, 600, 1200 and records the first one the
    /// value contains, so "&lt;&lt;/HWResolution[600 600]&gt;&gt;setpagedevice" gives 600; any
    /// other resolution adds nothing.
    /// </summary>
    private static void LoadDpiSettings(PrinterInfo printerInfo, string key, string value, string options)
    {
        // Only value with 'setpagedevice' is required as config command
        if (!value.Contains("setpagedevice")) return;

        // FROM PPD SPEC: Each of the supplemental keywords in the group defines a PostScript parameter using the setpagedevice operator.
        // PPD files in older releases used a single keyword with multiple options that defined all of the PostScript parameters needed to modify the device resolution.
        if (value.Contains("150 150"))
        {
            printerInfo.CupsQueueSettings.DpiOptions.Add(new CupsLocalQueueDpiSettings
            {
                Key = key.ToLower(),
                Options = options.ToLower(),
                Dpi = 150
            });
        }
        else if (value.Contains("300 300"))
        {
            printerInfo.CupsQueueSettings.DpiOptions.Add(new CupsLocalQueueDpiSettings
            {
                Key = key.ToLower(),
                Options = options.ToLower(),
                Dpi = 300
            });
        }
        else if (value.Contains("600 600"))
        {
            printerInfo.CupsQueueSettings.DpiOptions.Add(new CupsLocalQueueDpiSettings
            {
                Key = key.ToLower(),
                Options = options.ToLower(),
                Dpi = 600
            });
        }
        else if (value.Contains("1200 1200"))
        {
            printerInfo.CupsQueueSettings.DpiOptions.Add(new CupsLocalQueueDpiSettings
            {
                Key = key.ToLower(),
                Options = options.ToLower(),
                Dpi = 1200
            });
        }
    }

    /// <summary>
    /// For each DPI choice, looks for "*Default&lt;key&gt;: &lt;option&gt;", matching the key in
    /// any case and ending the captured option at whitespace. A choice counts as the default when
    /// its lowercased options text contains that option, e.g. "*DefaultResolution: 600dpi" picks
    /// the entry whose options are "600dpi/600 dpi". Later matches overwrite earlier ones, so the
    /// last matching choice wins.
    /// </summary>
    private static void ParseDefaultDpi(PrinterInfo printerInfo, string ppdContent)
    {
        foreach (var defInfo in printerInfo.CupsQueueSettings.DpiOptions)
        {
            var defKey = defInfo.Key;

            var dpiDefRx = new Regex(@$"^\*Default{Regex.Escape(defKey)}[ \t]*:[ \t]*([^\s\n]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ECMAScript);
            var defMatch = dpiDefRx.Match(ppdContent);

            if (!defMatch.Success) continue;

            var defOption = defMatch.Groups[1].ToString().ToLower();

            if (!defInfo.Options.Contains(defOption)) continue;

            printerInfo.CupsQueueSettings.DefaultDpi = defInfo.Dpi;
        }
    }
    
    /// <summary>
    /// Same lookup for duplex, using the key text before any '/'. It only ever sets
    /// IsDuplexByDefault to true: "*DefaultDuplex: DuplexNoTumble" matches the generic entry, while
    /// "None" does not.
    /// </summary>
    private static void ParseDefaultDuplexSetting(PrinterInfo printerInfo, string ppdContent)
    {
        foreach (var defInfo in printerInfo.CupsQueueSettings.DuplexOptions)
        {
            var defKey = defInfo.Keys.Split("/")[0];

            var dpiDefRx = new Regex(@$"^\*Default{Regex.Escape(defKey)}[ \t]*:[ \t]*([^\s\n]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ECMAScript);
            var defMatch = dpiDefRx.Match(ppdContent);

            if (!defMatch.Success) continue;

            var defOption = defMatch.Groups[1].ToString().ToLower();

            if (!defInfo.Options.Contains(defOption)) continue;

            printerInfo.CupsQueueSettings.IsDuplexByDefault = true;
        }
    }

    /// <summary>
    /// A default that names one of the grayscale choices turns IsColorByDefault off; e.g.
    /// "*DefaultColorModel: Gray" gives "gray", which the generic entry's options "gray/black and
    /// white" contain. The check is a substring test, so a short default option can match a longer
    /// choice.
    /// </summary>
    private static void ParseDefaultColorSetting(PrinterInfo printerInfo, string ppdContent)
    {
        foreach (var defInfo in printerInfo.CupsQueueSettings.GrayscaleOptions)
        {
            var defKey = defInfo.Keys.Split("/")[0];

            var dpiDefRx = new Regex(@$"^\*Default{Regex.Escape(defKey)}[ \t]*:[ \t]*([^\s\n]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ECMAScript);
            var defMatch = dpiDefRx.Match(ppdContent);

            if (!defMatch.Success) continue;

            var defOption = defMatch.Groups[1].ToString().ToLower();

            if (!defInfo.Options.Contains(defOption)) continue;

            printerInfo.CupsQueueSettings.IsColorByDefault = false;
        }
    }

    /// <summary>
    /// Appended to every parsed PPD after the option walk, so each printer has a ColorModel=Gray
    /// and a Duplex=DuplexNoTumble choice even when its PPD offers none; entries found in the PPD
    /// come first in each list.
    /// </summary>
    private static void AddGenericConversionCommands(PrinterInfo printerInfo)
    {
        printerInfo.CupsQueueSettings.GrayscaleOptions.Add(new CupsQueueSettings
        {
            Keys = "colormodel",
            Options = "gray/black and white",
            ConversionKeyCommand = "ColorModel",
            ConversionValueCommand = "Gray"
        });

        printerInfo.CupsQueueSettings.DuplexOptions.Add(new CupsQueueSettings
        {
            Keys = "duplex",
            Options = "duplexnotumble/long edge",
            ConversionKeyCommand = "Duplex",
            ConversionValueCommand = "DuplexNoTumble"
        });
    }


    /// <summary>
    /// Escapes double quotes in the queue name before quoting it on the lpoptions command line. Of
    /// the listed options, those CupsParserUtils treats as page-size keys are converted; when
    /// several match, the last one sets DefaultPaperSize.
    /// </summary>
    private void ParseDefaultPageSize(PrinterInfo printer)
    {
        var printerName = (printer.PrinterName ?? "").Replace("\"", "\\\"");
        var defaultPageSizes = CupsParserUtils.ParsePrinterOptions(unixProcessCaller.CallProcess("/usr/bin/lpoptions", "-p \"" + printerName + "\" -l"))
            .Where(opt => CupsParserUtils.ContainsGenericPageSizeKey(opt.Item1))
            .Select(p => p.Item2);

        foreach (var pageSize in defaultPageSizes)
        {
            printer.CupsQueueSettings.DefaultPaperSize = CupsParserUtils.GetGenericPageSize(pageSize);
        }
    }
    
    /// <summary>
    /// Group 1 is the key after '*' and must start with a letter or digit, so PPD comment lines
    /// beginning "*%" never match; group 2 is the option text up to the colon.
    /// </summary>
    [GeneratedRegex(@"^\*([a-zA-Z0-9]{1}[^\s\n]+)[ \t]+([^\n:]+)[ \t]*:", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.ECMAScript)]
    private static partial Regex KeyRegex();
    
    /// <summary>
    /// [^"]+ also matches line breaks, so a quoted value spanning several lines is taken whole.
    /// </summary>
    [GeneratedRegex(@"""([^""]+)""", RegexOptions.Compiled | RegexOptions.Singleline)]
    private static partial Regex ValueRegex();

    [GeneratedRegex(@"^\*ColorDevice[ \t]*:[ \t]*([^\n]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex ColorRegex();

    [GeneratedRegex(@"^\*defaultcolorspace[ \t]*:[ \t]*([^\n]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex ColorSpaceRegex();

    [GeneratedRegex(@"^\*ModelName[ \t]*:[ \t]*([^\n]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex ModelRegex();

    [GeneratedRegex(@"^\*NickName[ \t]*:[ \t]*([^\n]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex NicknameRegex();

    [GeneratedRegex(@"/Duplex[ \t]*True", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex DuplexRegex();
    
    [GeneratedRegex(@"\s")]
    private static partial Regex WhitespaceRegex();
}
