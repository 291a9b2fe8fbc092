/*
 * Deserializes a JSON string into T without throwing. Blank input returns false with a default
 * result. Any serializer error, including a JSON member that T does not have, is handled and makes
 * the method return false.
 */
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace CalleNix.Domain.Commons;

public static class JsonTryParse
{
    public static bool TryParseJson<T>(this string jsonStr, out T result)
    {
        if (string.IsNullOrWhiteSpace(jsonStr))
        {
            result = default(T);
            return false;
        }

        var success = true;
        var settings = new JsonSerializerSettings
        {
            Error = (_, args) =>
            {
                success = false;
                args.ErrorContext.Handled = true;
            },
            MissingMemberHandling = MissingMemberHandling.Error
        };

        // When this returns false, result may still hold a partly filled object or null, so check
        // the return value before using it.
        result = JsonConvert.DeserializeObject<T>(jsonStr, settings);
        return success;
    }
}
