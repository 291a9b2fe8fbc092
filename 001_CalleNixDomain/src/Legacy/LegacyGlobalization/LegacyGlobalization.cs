/*
 * Loads a semicolon-separated translation table from a text file next to the running executable,
 * then uses it to turn resource keys, which may carry quoted arguments, into localized text. The
 * constructor reads the configured language once and passes it to LoadTranslation, which picks a
 * file name and hands it to ReadResourcesFile to fill the shared resourcesMap. Globalize only
 * reads that map. If loading throws, the error is just logged, the map stays empty, and every
 * Globalize call returns its input unchanged.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Models.Settings;
using Serilog;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace CalleNix.Domain.Legacy.LegacyGlobalization
{
    public class LegacyGlobalization : ILegacyGlobalization
    {
        /// <summary>
        /// Shared by every load: later loads add to this table and overwrite duplicate keys, and
        /// nothing ever clears it.
        /// </summary>
        private readonly Dictionary<string, string> resourcesMap = new Dictionary<string, string>();

        public LegacyGlobalization(IOptionsMonitor<AboutSettings> about)
        {
            // Catching here means a missing or unreadable translation file does not make
            // construction fail.
            try
            {
                LoadTranslation(about.CurrentValue.Language);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Legacy globalization failed");
            }
        }

        public void LoadTranslation(string culture)
        {

            // Any value not listed, null included, reaches the default case and loads en-US.txt.
            switch (culture)
            {
                case "1046": //pt
                    ReadResourcesFile("pt-BR.txt");
                    break;
                case "3082": //es
                    ReadResourcesFile("es-ES.txt");
                    break;
                case "2052": //ch
                    ReadResourcesFile("zh-CN.txt");
                    break;
                case "1031":
                    ReadResourcesFile("de-DE.txt");
                    break;
                case "1036": //fr
                    ReadResourcesFile("fr-FR.txt");
                    break;
                case "1040": //it
                    ReadResourcesFile("it-IT.txt");
                    break;
                case "1033": //en
                default:
                    ReadResourcesFile("en-US.txt");
                    break;
            }
        }

        private void ReadResourcesFile(string file)
        {
            // The file is looked for beside the process's main module. If that path is unknown,
            // the directory becomes empty and the bare file name resolves against the current
            // working directory.
            var mainPath = Process.GetCurrentProcess().MainModule?.FileName;
            var msgPath = Path.Combine(Path.GetDirectoryName(mainPath) ?? string.Empty, file);

            Log.Debug("Loading translation file: {0}", msgPath);

            if (!File.Exists(msgPath))
            {
                throw new FileNotFoundException("Translation file not found");
            }

            var fileContent = File.ReadAllText(msgPath);
            // Splitting on both CR and LF and dropping empty entries handles either line ending
            // and skips blank lines.
            var lines = fileContent.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                var separatorIndex = line.IndexOf(';');
                // Only the first ';' separates key from value, so "Hello;a;b" stores key "Hello"
                // with value "a;b". Lines with no ';', or that start with one, are ignored.
                if (separatorIndex > 0)
                {
                    string key = line.Substring(0, separatorIndex);
                    string value = line.Substring(separatorIndex + 1);
                    resourcesMap[key] = value;
                }
            }
        }

        public string Globalize(string resourceKey)
        {
            try
            {
                // Throwing sends an empty table into the catch below, so the error is logged on
                // each call and the caller gets its key back.
                if (resourcesMap.Count == 0)
                {
                    throw new InvalidOperationException("Globalize: Resources map is empty.");
                }

                // Example: for "@@Msg,'Name'" the "@@" is dropped, the regex strips each ,'...'
                // group so "Msg" is looked up, and then quotes are removed and the comma split
                // yields ["Msg","Name"].
                string key = resourceKey.StartsWith("@@") ? resourceKey.Substring(2) : resourceKey;
                string extractKeyRegex = key;
                var regex = new Regex(",'([^']+)'");
                if (regex.Match(extractKeyRegex).Success)
                {
                    extractKeyRegex = regex.Replace(extractKeyRegex, "");
                }

                if (!resourcesMap.ContainsKey(extractKeyRegex))
                {
                    // An unknown key comes back exactly as passed, "@@" prefix included.
                    return resourceKey;
                }

                string value = resourcesMap[extractKeyRegex];
                string[] fields = key.Replace("'", "").Split(',');
                if (fields != null && fields.Length > 0)
                {
                    // Placeholders start at {1} because fields[0] is the key itself. Each argument
                    // replaces its placeholder either as written or, if it is itself a key, as
                    // that key's lowercased translation.
                    for (int i = 1; i < fields.Length; i++)
                    {
                        string regexKey = "{" + i.ToString() + "}";
                        string regexText = fields[i].StartsWith("@@") ? fields[i].Substring(2) : fields[i];
                        if (resourcesMap.ContainsKey(regexText))
                        {
                            regexText = resourcesMap[regexText].ToLower();
                        }

                        value = value.Replace(regexKey, regexText);
                    }
                }

                return value;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error on legacy globalization");
                return resourceKey;
            }
        }
    }
}
