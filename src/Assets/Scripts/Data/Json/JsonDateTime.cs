using System;
using System.Globalization;

namespace Data.Json
{
    /// <summary>
    /// Date and time text as the web API writes it ("yyyy-MM-dd HH:mm", or only the day)
    /// </summary>
    public static class JsonDateTime
    {
        public const string format = "yyyy-MM-dd HH:mm";

        private static readonly string[] Formats = { format, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" };

        public static DateTime? Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            DateTime result;
            if (DateTime.TryParseExact(text.Trim(), Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return null;
        }

        public static string Format(DateTime? dateTime)
        {
            return dateTime.HasValue ? dateTime.Value.ToString(format, CultureInfo.InvariantCulture) : "";
        }
    }
}
