/*
 * Fills a settings object from a JSON file by reflection. Each public property whose name is a
 * top-level key is converted by its type (enum, bool, int, string, or else Uri) and set through
 * SetPropertyValue. For the agent settings file, silent-install migration runs on the parsed node
 * first. A failure reading the whole file or converting one value is logged and swallowed, and the
 * affected properties keep their previous values. Two extension methods replace base64
 * keyring-encrypted passwords with their decrypted text in place.
 */
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using Vanara.Extensions.Reflection;

namespace CalleNix.Domain.Features.Settings
{
    [ExcludeFromCodeCoverage]
    public static class SettingsFilesLoader
    {
        private static readonly JsonSerializerOptions jsonOptions = new() { WriteIndented = true };

        public static void ParseSettingFile<T>(this T agentSettings, string fileName)
        {
            // Only a missing file that is not one of the three known settings paths is skipped. A
            // missing known file goes on, fails to read and is logged by the catch below.
            if (ShouldIgnore(fileName))
            {
                return;
            }

            var rawSettings = string.Empty;
            try
            {
                rawSettings = File.ReadAllText(fileName);
                // A file holding the JSON literal null parses to null and is reported through the
                // same catch.
                var json = JsonNode.Parse(rawSettings) ?? throw new ParserException(fileName + " resulted in a null json");

                // Migration runs first and removes the keys it moves from this node, so those keys
                // are not applied to the settings object below. The path match is exact string
                // equality.
                if (fileName.Equals(ServiceDefaults.AgentSettingsJsonPath))
                {
                    SilentInstallSettingsLoader.LoadSilentInstallSettings(json);
                }

                var agentSettingsProps = typeof(T).GetProperties();
                foreach (var property in agentSettingsProps)
                {
                    // Keys are matched case-sensitively to property names. A JSON null or a
                    // missing key leaves the property unchanged.
                    var rawValue = json[property.Name];
                    if (rawValue != null)
                    {
                        // Unwrapping Nullable lets an int? property take the Int32 branch.
                        var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        ParseValue(agentSettings, propertyType, property.Name, rawValue);
                    }
                }  
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error parsing file {0}", fileName);
            }
        }

        private static void ParseValue<T>(T agentSettings, Type type, string propName, JsonNode rawValue)
        {
            string valueStr = rawValue.ToString();
            // String values yield their unquoted text; empty or whitespace text keeps the current
            // value.
            if (string.IsNullOrWhiteSpace(valueStr))
            {
                return;
            }

            TypeCode valueTypeCode = Type.GetTypeCode(type);

            try
            {
                // Enums are tested first because GetTypeCode reports an enum's underlying type, so
                // an int-based enum would otherwise reach ParseInt. Enum.Parse takes a member name
                // or a numeric string, case-sensitively.
                if (type.IsEnum)
                {
                    agentSettings.SetPropertyValue(propName, Enum.Parse(type, valueStr));
                }
                else if (valueTypeCode == TypeCode.Boolean)
                {
                    ParseBool(agentSettings, valueStr, propName);
                }
                else if (valueTypeCode == TypeCode.Int32)
                {
                   ParseInt(agentSettings, valueStr, propName);
                }
                else if (valueTypeCode == TypeCode.String)
                {
                    agentSettings.SetPropertyValue(propName, valueStr);
                }
                else if (valueTypeCode == Type.GetTypeCode(typeof(Uri)))
                {
                    ParseUri(agentSettings, valueStr, propName);
                }
            }
            catch (Exception)
            {
                Serilog.Log.Error("Key {0} has a invalid value", propName);
                return;
            }
        }

        private static void ParseBool<T>(T agentSettings, string valueStr, string propName)
        {
            valueStr = valueStr.Replace("\"", "").Replace("'", "");

            // Integers count as true when positive: 2 is true, while 0 and -1 are false. Other
            // text must be a lowercase JSON true or false; "True" throws and ParseValue logs it.
            if (int.TryParse(valueStr, out var valueInt))
            {
                agentSettings.SetPropertyValue(propName, valueInt > 0);
                return;
            }

            bool valueBool = JsonSerializer.Deserialize<bool>(valueStr);
            agentSettings.SetPropertyValue(propName, valueBool);
        }

        private static void ParseInt<T>(T agentSettings, string valueStr, string propName)
        {
            valueStr = valueStr.Replace("\"", "").Replace("'", "");
            // Quotes are stripped, so '42' becomes 42. Out-of-range or non-numeric text throws and
            // is logged by ParseValue.
            agentSettings.SetPropertyValue(propName, int.Parse(valueStr));
        }

        private static void ParseUri<T>(T agentSettings, string valueStr, string propName)
        {
            // The Uri constructor needs an absolute URI; relative text throws and is logged by
            // ParseValue.
            var valueUri = new Uri(valueStr);
            agentSettings.SetPropertyValue(propName, valueUri);
        }

        private static bool ShouldIgnore(string fileName)
        {
            var exists = File.Exists(fileName);
            bool isKnownFile = fileName == ServiceDefaults.AgentSettingsJsonPath ||
                               fileName == ServiceDefaults.ToolSettingsJsonPath ||
                               fileName == ServiceDefaults.AboutSettingsJsonPath;

            return !exists && !isKnownFile;
        }

        public static void DecryptDatabaseSettings(this DatabaseSettings dbSettings, IKeyring keyring)
        {
            try
            {
                // A null or non-base64 password throws and is left as it stands, with a warning. A
                // password that decodes to no bytes is set to empty.
                var encryptedKey = Convert.FromBase64String(dbSettings.Password);
                if (encryptedKey.Length != 0)
                {
                    dbSettings.Password = keyring.Decrypt(encryptedKey);
                }
                else
                {
                    dbSettings.Password = string.Empty;
                }
            }
            catch
            {
                Serilog.Log.Warning("Database credentials is not encrypted. Please use the Admin tool to encrypt your credentials");
            }
        }

        public static void DecryptCertificateSettings(this CertificateSettings certSettings, IKeyring keyring)
        {
            try
            {
                // Null or empty passwords are skipped. A value that is not base64, or that fails
                // to decrypt, is left unchanged and a warning is logged.
                if (!string.IsNullOrEmpty(certSettings.CertificatePassword))
                    certSettings.CertificatePassword = keyring.Decrypt(Convert.FromBase64String(certSettings.CertificatePassword));
            }
            catch
            {
                Serilog.Log.Warning("Certificate password is not encrypted. Please use the Admin tool to encrypt it");
            }
        }
    }
}
