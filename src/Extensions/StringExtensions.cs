using System.Globalization;

namespace GALMEZA.Extensions
{
    public static class StringExtensions
    {
        public static string FirstCharToLower(this string text)
        {
            if (string.IsNullOrEmpty(text) || char.IsLower(text[0]))
                return text;

            return char.ToLowerInvariant(text[0]) + text[1..];
        }

        /// <summary>
        /// Converts the text to T (a string, an enum by name or number, or a number or bool in the
        /// invariant culture).
        /// </summary>
        public static T Parse<T>(this string text)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

            if (type == typeof(string))
                return (T)(object)text;

            if (type.IsEnum)
                return (T)Enum.Parse(type, text, ignoreCase: true);

            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
