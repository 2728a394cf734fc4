using System.Collections.Generic;
using Newtonsoft.Json;

namespace BXPUtil
{
    /// <summary>
    /// JSON helpers for the parameters the native plugins hand back (e.g. download request callbacks).
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// Parses a JSON object into a dictionary (numbers as long, strings as string); null if the text is not a JSON object.
        /// </summary>
        public static Dictionary<string, object> dictionaryFromJson(this string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
