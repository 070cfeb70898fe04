// Stand-in for the company's REST API + SignalR hub: JSON settings (PascalCase, case-insensitive reading,
// DateTime without offset) and the lenient parsing of the strings the app sends (culture-dependent dates, amounts).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using QuataTix.Server.Wire;

namespace QuataTix.Server
{
    public static class Json
    {
        public static readonly JsonSerializerOptions Options = Configure(new JsonSerializerOptions());

        public static JsonSerializerOptions Configure(JsonSerializerOptions o)
        {
            o.PropertyNamingPolicy = null;
            o.DictionaryKeyPolicy = null;
            o.PropertyNameCaseInsensitive = true;
            o.NumberHandling = JsonNumberHandling.AllowReadingFromString;
            o.ReadCommentHandling = JsonCommentHandling.Skip;
            o.AllowTrailingCommas = true;
            o.Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            o.Converters.Add(new PlainDateTimeConverter());
            return o;
        }
    }

    /// <summary>Writes DateTime as "2024-03-14T09:30:00" (no offset, as the company server does); reads ISO strings leniently.</summary>
    public class PlainDateTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var s = reader.GetString();
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d))
            {
                if (d.Kind == DateTimeKind.Utc)
                {
                    d = d.ToLocalTime();
                }
                return DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
            }
            return Lenient.ClientDate(s, "date");
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
        }
    }

    public static class Lenient
    {
        /// <summary>
        /// A date the app wrote with DateTime.ToString() (current culture, e.g. "3/14/2024 12:00:00 AM"), or ISO.
        /// Tries the exact general pattern of the current culture, then of the invariant culture, then ISO,
        /// then loose parsing in the invariant and current cultures.
        /// </summary>
        public static DateTime ClientDate(string text, string field)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new StoreException(400, $"{field} is required");
            }
            var s = text.Trim();
            var cur = CultureInfo.CurrentCulture;
            var inv = CultureInfo.InvariantCulture;
            const DateTimeStyles ws = DateTimeStyles.AllowWhiteSpaces;
            if (DateTime.TryParseExact(s, new[] { "G", "g", "d" }, cur, ws, out var d)
                || DateTime.TryParseExact(s, new[] { "G", "g", "d" }, inv, ws, out d)
                || DateTime.TryParseExact(s, new[] { "yyyy-MM-dd", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF" }, inv, ws, out d)
                || DateTime.TryParse(s, inv, ws, out d)
                || DateTime.TryParse(s, cur, ws, out d))
            {
                return DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
            }
            throw new StoreException(400, $"Invalid {field} '{text}'");
        }

        /// <summary>An amount typed in the app: "12.50" or "12,50" (a lone comma is the decimal mark; no thousands separators); null when empty.</summary>
        public static decimal? Decimal(string text, string field)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            var s = text.Trim().TrimStart('$');
            if (s.Contains(',') && !s.Contains('.'))
            {
                s = s.Replace(',', '.');
            }
            const NumberStyles st = NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;
            if (decimal.TryParse(s, st, CultureInfo.InvariantCulture, out var v) || decimal.TryParse(s, st, CultureInfo.CurrentCulture, out v))
            {
                return v;
            }
            throw new StoreException(400, $"Invalid {field} '{text}'");
        }

        public static int? Int(string text, string field)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            if (int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v))
            {
                return v;
            }
            throw new StoreException(400, $"Invalid {field} '{text}'");
        }
    }
}
