/*
 * Reads a printer's PPD file from the CUPS PPD directory and turns it into a CupsPpdParseResult:
 * driver name, colour capability, lists of grayscale, duplex and resolution options with the key
 * and value needed to request each, and defaults for colour, duplex, resolution and page size.
 * Parse scans every "*Key Option: ..." entry and hands it to the Load methods, appends generic
 * entries, then derives defaults from those lists, so order matters: the default parsers only see
 * entries added before them. Page size comes from lpoptions output rather than the PPD. A missing
 * file yields an empty result; any exception is logged and the partly filled result returned.
 */
using System.IO;
using System.Text.RegularExpressions;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Infra.ExternalServices.CUPS;

public partial class PpdParser : IPpdParser
{
    private readonly IFileSystem fs;
    private readonly IFile file;
    private readonly IUnixProcessCaller unixProcessCaller;
    
    /// <summary>
    /// Each regex field is taken once per instance from the generated patterns at the end of the
    /// class.
    /// </summary>
    private readonly Regex keyRx = KeyRegex();
    private readonly Regex valueRx = ValueRegex();
    private readonly Regex colorDeviceRx = ColorRegex();
    private readonly Regex colspDeviceRx = ColorSpaceRegex();
    private readonly Regex modelRx = ModelRegex();
    private readonly Regex nicknameRx = NicknameRegex();
    private readonly Regex duplexRx = DuplexRegex();

    public PpdParser(IFileSystem fs, IFile file, IUnixProcessCaller unixProcessCaller)
    {
        this.fs = fs;
        this.file = file;
        this.unixProcessCaller = unixProcessCaller;
    }

    public CupsPpdParseResult Parse(CupsPrinterInfo printerInfo)
    {
        var result = new CupsPpdParseResult();
        // The PPD is looked up under the raw printer name, without the normalisation used when
        // queues are created.
        var printerPPDPath = Path.Combine(ServiceDefaults.CupsPpdPath, printerInfo.PrinterName + ".ppd");
        
        try
        {
            if (!fs.FileExists(printerPPDPath))
            {
                return result;
            }

            var ppdContent = file.ReadAllText(printerPPDPath);
            result.Driver = GetDriverName(ppdContent);
            
            result.CupsQueueSettings = new CupsLocalQueueSettings()
            {
                IsColorDevice = IsColorDevice(ppdContent),
                IsColorByDefault = IsColorByDefault(ppdContent),
            };
            
            foreach (Match kmatch in keyRx.Matches(ppdContent))
            {
                // An offset of 0 is treated as no usable position and the entry is skipped.
                int MatchIndex = CupsParserUtils.GetKeySearchOffset(kmatch, ppdContent);

                if (MatchIndex != 0)
                {
                    // The value is the first double-quoted string at or after that offset, quotes
                    // included, and may span several lines.
                    Match vmatch = valueRx.Match(ppdContent, MatchIndex);
                    if (vmatch.Success)
                    {
                        string key = kmatch.Groups[1].ToString();
                        
                        // Keys containing OpenUI open an option group rather than define a choice,
                        // so they are not classified.
                        if (!key.Contains("OpenUI"))
                        {
                            string options = kmatch.Groups[2].ToString();
                            string val = vmatch.ToString();
                            
                            // All three loaders see every entry and decide on their own, so one
                            // entry can land in more than one list.
                            LoadGrayscaleOptions(result, key, val, options);
                            LoadDpiSettings(result, key, val, options);
                            LoadDuplexOptions(result, key, val, options);
                        }
                    }
                }
            }
            
            // Generic entries are added before the default parsers run, so a *DefaultColorModel or
            // *DefaultDuplex line can match them too.
            AddGenericConversionCommands(result);
            ParseDefaultColorSetting(result, ppdContent);
            ParseDefaultDuplexSetting(result, ppdContent);
            ParseDefaultDpi(result, ppdContent);
            ParseDefaultPageSize(printerInfo, result);            
            // Runs last, so the Epson entries take no part in default detection.
            AddEpsonConversionSupport(result);
        }
        catch (Exception e)
        {
            Log.Error("Error parsing ppd file {0}: {1}", printerPPDPath, e);
        }

        return result;
    }

    /// <summary>
    /// A missing *ColorDevice line means colour; only a value containing "false" or "off" in any
    /// case, e.g. "*ColorDevice: False", marks the device monochrome.
    /// </summary>
    private bool IsColorDevice(string ppdContent)
    {
        var match = colorDeviceRx.Match(ppdContent);

        if (match.Success)
        {
            var value = match.Groups[1].ToString().ToLower();

            if (value.Contains("false") || value.Contains("off"))
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// First guess from *DefaultColorSpace: a value mentioning gray, bw, black or white means
    /// grayscale by default, a missing line means colour. ParseDefaultColorSetting can later turn
    /// this false, never back to true.
    /// </summary>
    private bool IsColorByDefault(string ppdContent)
    {
        var match = colspDeviceRx.Match(ppdContent);

        if (match.Success)
        {
            var value = match.Groups[1].ToString().ToLower();

            if (value.Contains("gray") || value.Contains("bw") ||
                value.Contains("black") || value.Contains("white"))
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// NickName wins over ModelName and quotes are stripped, so *NickName: "Generic PCL Laser"
    /// gives Generic PCL Laser; with neither line the Driverless default is returned.
    /// </summary>
    private string GetDriverName(string ppdContent)
    {
        var match = nicknameRx.Match(ppdContent);
        
        if (!match.Success)
        {
            match = modelRx.Match(ppdContent);
        }

        if (match.Success)
        {
            return match.Groups[1].ToString().Replace("\"", "").Replace("'", "");
        }

        return ServiceDefaults.Driverless;
    }

    /// <summary>
    /// Records a grayscale choice when the value holds "Gray" (case-sensitive) or the option text
    /// holds gray in any case, and the entry looks like a device setting. Example: *ColorModel
    /// Gray/Grayscale: "&lt;&lt;/cupsColorModel 3&gt;&gt;setpagedevice" gives Keys "colormodel",
    /// Options "gray/grayscale", ConversionKeyCommand "ColorModel" and ConversionValueCommand
    /// "Gray".
    /// </summary>
    private static void LoadGrayscaleOptions(CupsPpdParseResult printerInfo, string key, string value, string options)
    {
        if (IsIgnoredGrayscaleSetting(key, value))
        {
            return;
        }
        
        if (value.Contains("Gray") || options.Contains("gray", StringComparison.InvariantCultureIgnoreCase))
        {
            if (value.Contains("setpagedevice") || value.Contains("PJL") || value.Contains("ColorModel")
                || key.Contains("ColorModel"))
            {
                printerInfo.CupsQueueSettings.GrayscaleOptions.Add(new CupsQueueSettings()
                {
                    Keys = key.ToLower(),
                    Options = options.ToLower(),
                    ConversionKeyCommand = RemoveWhitespaceRegex().Replace(key.Split("/")[0], ""),
                    ConversionValueCommand =
                        RemoveWhitespaceRegex().Replace(options.Split("/")[0], ""),
                });
            }
        }
    }

    /// <summary>
    /// All three checks are case-insensitive substring tests.
    /// </summary>
    private static bool IsIgnoredGrayscaleSetting(string key, string value)
    {
        return key.Contains("gbtn", StringComparison.InvariantCultureIgnoreCase) ||
               key.Contains("GrayscaleMode", StringComparison.InvariantCultureIgnoreCase) ||
               value.Contains("GrayscaleMode", StringComparison.InvariantCultureIgnoreCase);
    }

    private void LoadDuplexOptions(CupsPpdParseResult printerInfo, string key, string value, string options)
    {
        // Only setpagedevice values are inspected; entries that set duplex another way are not
        // collected.
        if (!value.Contains("setpagedevice"))
        {
            return;
        }
        
        // Needs "/Duplex true" in any case with spaces or tabs between, e.g. *Duplex
        // DuplexNoTumble/Long Edge: "<</Duplex true/Tumble false>>setpagedevice" gives
        // ConversionValueCommand "DuplexNoTumble"; a "/Duplex false" entry is not collected.
        var match = duplexRx.Match(value);
        if (match.Success)
        {
            printerInfo.CupsQueueSettings.DuplexOptions.Add(new CupsQueueSettings()
            {
                Keys = key.ToLower(),
                Options = options.ToLower(),
                ConversionKeyCommand = RemoveWhitespaceRegex().Replace(key.Split("/")[0], ""),
                ConversionValueCommand =
                    RemoveWhitespaceRegex().Replace(options.Split("/")[0], "")
            });
        }
    }

    /// <summary>
    /// Only square resolutions of 150, 300, 600 or 1200 are recognised, tested by substring in that
    /// order; a value holding "[600 600]" gives Dpi 600, while "600 1200" or "2400 2400" adds
    /// nothing.
    /// </summary>
    private static void LoadDpiSettings(CupsPpdParseResult printerInfo, string key, string value, string options)
    {
        if (!value.Contains("setpagedevice"))
        {
            return;
        }
        
        if (value.Contains("150 150"))
        {
            printerInfo.CupsQueueSettings.DpiOptions.Add(new CupsLocalQueueDpiSettings()
            {
                Key = key.ToLower(), Options = options.ToLower(), Dpi = 150
            });
        }
        else if (value.Contains("300 300"))
        {
            printerInfo.CupsQueueSettings.DpiOptions.Add(new CupsLocalQueueDpiSettings()
            {
                Key = key.ToLower(), Options = options.ToLower(), Dpi = 300
            });
        }
        else if (value.Contains("600 600"))
        {
            printerInfo.CupsQueueSettings.DpiOptions.Add(new CupsLocalQueueDpiSettings()
            {
                Key = key.ToLower(), Options = options.ToLower(), Dpi = 600
            });
        }
        else if (value.Contains("1200 1200"))
        {
            printerInfo.CupsQueueSettings.DpiOptions.Add(new CupsLocalQueueDpiSettings()
            {
                Key = key.ToLower(), Options = options.ToLower(), Dpi = 1200
            });
        }
    }

    /// <summary>
    /// For each collected entry, looks up *Default&lt;key&gt;: value and sets DefaultDpi when the
    /// entry's option text contains that value in lower case; later matches overwrite earlier ones.
    /// Example: *DefaultResolution: 600dpi matches only the entry with options "600dpi/600 dpi", so
    /// DefaultDpi becomes 600. With no match DefaultDpi keeps its initial value.
    /// </summary>
    private static void ParseDefaultDpi(CupsPpdParseResult printerInfo, string ppdContent)
    {
        foreach (var dpiSetting in printerInfo.CupsQueueSettings.DpiOptions)
        {
            var key = dpiSetting.Key;
            // Escape keeps key characters literal; IgnoreCase is needed because the stored key was
            // lower-cased.
            var findSettingsPattern =
                new Regex(@"^\*Default" + Regex.Escape(key) + @"[ \t]*:[ \t]*([^\s\n]+)", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.ECMAScript);

            var m = findSettingsPattern.Match(ppdContent);

            if (m.Success)
            {
                var value = m.Groups[1].ToString().ToLower();

                if (dpiSetting.Options.Contains(value))
                {
                    printerInfo.CupsQueueSettings.DefaultDpi = dpiSetting.Dpi;
                }
            }
        }
    }


    /// <summary>
    /// Only ever sets IsDuplexByDefault to true. Example: *DefaultDuplex: DuplexNoTumble gives
    /// "duplexnotumble", found in the generic entry's "duplexnotumble/long edge", while "None"
    /// matches no entry.
    /// </summary>
    private static void ParseDefaultDuplexSetting(CupsPpdParseResult printerInfo, string ppdContent)
    {
        foreach (var duplexSetting in printerInfo.CupsQueueSettings.DuplexOptions)
        {
            var key = duplexSetting.Keys.Split("/")[0];

            var findSettingsPattern =
                new Regex(@"^\*Default" + Regex.Escape(key) + @"[ \t]*:[ \t]*([^\s\n]+)", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.ECMAScript);

            var m = findSettingsPattern.Match(ppdContent);

            if (m.Success)
            {
                var value = m.Groups[1].ToString().ToLower();

                if (duplexSetting.Options.Contains(value))
                {
                    printerInfo.CupsQueueSettings.IsDuplexByDefault = true;
                }
            }
        }
    }

    /// <summary>
    /// A default that selects any collected grayscale option, e.g. *DefaultColorModel: Gray, turns
    /// IsColorByDefault false.
    /// </summary>
    private static void ParseDefaultColorSetting(CupsPpdParseResult printerInfo, string ppdContent)
    {
        foreach (var colorSetting in printerInfo.CupsQueueSettings.GrayscaleOptions)
        {
            var key = colorSetting.Keys.Split("/")[0];
            
            var findSettingsPattern =
                new Regex(@"^\*Default" + Regex.Escape(key) + @"[ \t]*:[ \t]*([^\s\n]+)", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.ECMAScript);

            var m = findSettingsPattern.Match(ppdContent);

            if (m.Success)
            {
                var value = m.Groups[1].ToString().ToLower();

                if (colorSetting.Options.Contains(value))
                {
                    printerInfo.CupsQueueSettings.IsColorByDefault = false;
                }
            }
        }
    }
    
    /// <summary>
    /// Appended to every result, so each one has at least one grayscale and one duplex entry,
    /// ColorModel=Gray and Duplex=DuplexNoTumble, even when the PPD defines none.
    /// </summary>
    private static void AddGenericConversionCommands(CupsPpdParseResult printerInfo)
    {
        printerInfo.CupsQueueSettings.GrayscaleOptions.Add(new CupsQueueSettings()
        {
            Keys = "colormodel",
            Options = "gray/black and white",
            ConversionKeyCommand =
                "ColorModel",
            ConversionValueCommand = "Gray",
        });
        printerInfo.CupsQueueSettings.DuplexOptions.Add(new CupsQueueSettings()
        {
            Keys = "duplex",
            Options = "duplexnotumble/long edge",
            ConversionKeyCommand =
                "Duplex",
            ConversionValueCommand = "DuplexNoTumble",
        });
    }

    /// <summary>
    /// Runs lpoptions -l for the printer and keeps the generic page size of the last option whose
    /// key CupsParserUtils recognises as a page-size key; with none, DefaultPaperSize stays
    /// unchanged.
    /// </summary>
    private void ParseDefaultPageSize(CupsPrinterInfo printer, CupsPpdParseResult result)
    {
        foreach (var value in CupsParserUtils
                     .ParsePrinterOptions(unixProcessCaller.CallProcess(ServiceDefaults.LpOptions,
                         $"-p \"{printer.PrinterName}\" -l"))
                     .Where(opt => CupsParserUtils.ContainsGenericPageSizeKey(opt.Item1))
                     .Select(p => p.Item2))
        {
            result.CupsQueueSettings.DefaultPaperSize =
                CupsParserUtils.GetGenericPageSize(value);
        }
    }

    /// <summary>
    /// When a collected grayscale key contains EPRendering, three more option keys set to 0 are
    /// added next to it.
    /// </summary>
    private void AddEpsonConversionSupport(CupsPpdParseResult result)
    {
        if (result.CupsQueueSettings.GrayscaleOptions.Any(g => 
                g.ConversionKeyCommand.Contains("EPRendering")))
        {
            result.CupsQueueSettings.GrayscaleOptions.Add(new CupsQueueSettings()
            {
                Keys = "EPIJ_CMYK",
                Options = "0",
                ConversionKeyCommand =
                    "EPIJ_CMYK",
                ConversionValueCommand = "0",
            });
            
            result.CupsQueueSettings.GrayscaleOptions.Add(new CupsQueueSettings()
            {
                Keys = "EPPressSimulation",
                Options = "0",
                ConversionKeyCommand =
                    "EPPressSimulation",
                ConversionValueCommand = "0",
            });

            result.CupsQueueSettings.GrayscaleOptions.Add(new CupsQueueSettings()
            {
                Keys = "EPIJ_Ink_",
                Options = "0",
                ConversionKeyCommand =
                    "EPIJ_Ink_",
                ConversionValueCommand =
                    "0",
            });
        }
    }

    /// <summary>
    /// Captures the keyword and the option text up to the colon, e.g. "*ColorModel Gray/Grayscale:"
    /// gives "ColorModel" and "Gray/Grayscale"; lines without option text such as "*ColorDevice:
    /// True" do not match.
    /// </summary>
    [GeneratedRegex(@"^\*([a-zA-Z0-9]{1}[^\s\n]+)[ \t]+([^\n:]+)[ \t]*:", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.ECMAScript)]
    private static partial Regex KeyRegex();
    
    [GeneratedRegex(@"""([^""]+)""", RegexOptions.Compiled | RegexOptions.Singleline)]
    private static partial Regex ValueRegex();
    
    [GeneratedRegex(@"^\*ColorDevice[ \t]*:[ \t]*([^\n]+)", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex ColorRegex();
    
    [GeneratedRegex(@"^\*defaultcolorspace[ \t]*:[ \t]*([^\n]+)", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex ColorSpaceRegex();
    
    [GeneratedRegex(@"^\*ModelName[ \t]*:[ \t]*([^\n]+)", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex ModelRegex();
    
    [GeneratedRegex(@"^\*NickName[ \t]*:[ \t]*([^\n]+)", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex NicknameRegex();
    
    [GeneratedRegex(@"/Duplex[ \t]*True", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex DuplexRegex();

    /// <summary>
    /// Strips whitespace from conversion parts, e.g. option "Black and White" becomes
    /// "BlackandWhite".
    /// </summary>
    [GeneratedRegex("\\s")]
    private static partial Regex RemoveWhitespaceRegex();
}
