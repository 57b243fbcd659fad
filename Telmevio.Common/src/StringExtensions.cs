using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Telmevio.Common.Annotations;

namespace Telmevio.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// determines whether a string is null or empty
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// creates a substring from the beginning until the particular length
        /// </summary>
        /// <param name="s"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string Truncate(this string s, int length)
        {
            // A null or empty string comes back unchanged, and a length of zero or less leaves the
            // string untouched.
            if (string.IsNullOrEmpty(s)) return s;
            if (length > 0 && s.Length > length)
            {
                return s.Substring(0, length);
            }
            return s;
        }

        /// <summary>
        /// Resturns a substring from the end. Like visual basics right.
        /// </summary>
        /// <param name="s">The string to take the substring right from</param>
        /// <param name="length">The length of the substring</param>
        /// <returns>The requested substring</returns>
        public static string Right(this string s, int length)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            // Unlike Truncate, a null input gives an empty string here, and a negative length
            // makes Substring throw.
            if (s.Length > length)
            {
                return s.Substring(s.Length - length);
            }
            return s;
        }

        public static TEnum ToEnumValue<TEnum>(this string s)
        {
            return (TEnum) Enum.Parse(typeof (TEnum), s);
        }

        public static TEnum TryToEnumValue<TEnum>(this string s, TEnum defaultValue)
            where TEnum: struct
        {
            TEnum enumValue;
            // Parsing ignores case, and any unparsable text, null included, gives defaultValue.
            return
                Enum.TryParse(s, true, out enumValue)
                    ? enumValue
                    : defaultValue;
        }

        /// <summary>
        /// converts a string to bool. If the string is not set (null or empty), the value is false as default. 
        /// </summary>
        /// <param name="s">The string </param>
        /// <returns></returns>
        public static bool ToBoolean(this string s)
        {
            // Only blank input is treated as false; any other text besides "true" or "false" still
            // makes bool.Parse throw.
            if (string.IsNullOrWhiteSpace(s))
            {
                s = bool.FalseString;
            }
            return bool.Parse(s);
        }

        /// <summary>
        /// Converts a string to bool. The string is compared to parameter strings.
        /// </summary>
        /// <param name="s">The string to convert</param>
        /// <param name="trueValue">The representation of a bool true</param>
        /// <param name="falseValue">The representation of a bool false</param>
        /// <returns>true if s eq trueValue, false if s eq falseValue</returns>
        /// <exception cref="InvalidCastException">Throws an InvalidCastException if s does not represent trueValue or falseValue</exception>
        public static bool ToBoolean(this string s, string trueValue, string falseValue)
        {
            // Comparison is ordinal and case-sensitive, so "True" does not match "true".
            if (s == trueValue) return true;
            if (s == falseValue) return false;
            throw new InvalidCastException();
        }

        /// <summary>
        /// Caste a string to int
        /// </summary>
        /// <param name="s">The string to cast</param>
        /// <returns>The casted int value, or 0 if the string can not be converted</returns>
        public static int ToInt(this string s)
        {
            int r;
            // Parsing uses the invariant culture, so group separators are refused and values out
            // of range give 0, the same result as invalid text.
            return int.TryParse(s
                , NumberStyles.Integer
                , CultureInfo.InvariantCulture
                , out r) ? r : 0;
        }

        /// <summary>
        /// Cast string to T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s">The string to cast</param>
        /// <returns>The casted type T, or the default of T if the string can not be converted</returns>
        public static T ConvertTo<T>(this string s)
        {
            try
            {
                // Every conversion failure, including null for a value type, gives default(T),
                // which cannot be told apart from a real zero or false.
                return
                    (T) Convert.ChangeType(s, typeof (T), CultureInfo.InvariantCulture);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Cast a string to DateTime type
        /// </summary>
        /// <param name="s">The string that holds the datetime information</param>
        /// <param name="format">The format to use while parsing. If the format is not set, the dd.MM.yyyy will be used as default</param>
        /// <returns></returns>
        public static DateTime ToDateTime(this string s, string format)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                throw new ArgumentException("s must not be null or empty");
            }
            if (string.IsNullOrWhiteSpace(format))
            {
                format = @"dd.MM.yyyy";
            }
            return ToDateTime(s, format, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>
        /// Cast a string to DateTime type
        /// </summary>
        /// <param name="s">The string that holds the datetime information</param>
        /// <param name="format">The format to use while parsing. If the format is not set, the short date pattern "d" will be used as default</param>
        /// <param name="cultureInfo"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(this string s, string format, CultureInfo cultureInfo,
            DateTimeStyles style = DateTimeStyles.None)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                throw new ArgumentException("s must not be null or empty");
            }
            if (string.IsNullOrWhiteSpace(format))
            {
                format = @"d";
            }

            try
            {
                DateTime result;
                // TryParseExact is tried first with the given style; if it fails, ParseExact runs
                // without the style only to raise the exception that gets wrapped below.
                if (
                    DateTime.TryParseExact(s
                        , format
                        , cultureInfo
                        , style, out result))
                {
                    return result;
                }
                return DateTime.ParseExact(s
                    , format
                    , cultureInfo);
            }
            catch (Exception ex)
            {
                // The original exception is not kept as the inner exception, only its message.
                throw new Exception("Unable to convert " + s + " with format " + format + " to DateTime. " + ex.Message);
            }
        }

        /// <summary>
        /// Removes all inline white spaces of a string
        /// </summary>
        /// <param name="s">The string to remove the inlines from</param>
        /// <returns>A new string without inline white spaces</returns>
        public static string TrimInline(this string s)
        {
            return TrimInline(s, new HashSet<char>(new[] { ' ', '\t', '\n', '\r' }));
        }

        /// <summary>
        /// Removes specified characters inline from a string.
        /// </summary>
        /// <param name="s">The string to remove inline characters from</param>
        /// <param name="toExclude">The characters to exclude in string s</param>
        /// <returns>A new string without the specified characters.</returns>
        public static string TrimInline(this string s, IEnumerable<char> toExclude)
        {
            if (s == null) return null;
            StringBuilder builder = new StringBuilder();
            // Each character is checked with a linear search, so cost grows with the number of
            // excluded characters.
            char[] exclude = toExclude as char[] ?? toExclude.ToArray();
            for (int j = 0; j < s.Length; j++)
            {
                char c = s[j];
                if (!exclude.Contains(c))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        public static string TrimStart(this string s,
            string value,
            StringComparison comparisonType = StringComparison.Ordinal)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            // Only one occurrence of value is removed, not every repeated prefix; a null value
            // makes StartsWith throw.
            if (!s.StartsWith(value, comparisonType))
            {
                return s;
            }
            return s.Substring(value.Length);
        }

        public static string TrimEnd(this string s,
            string value,
            StringComparison comparisonType = StringComparison.Ordinal)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            // The last occurrence is removed only when it ends exactly at the end of the string,
            // so "abab".TrimEnd("ab") gives "ab".
            int startIndex = s.LastIndexOf(value, comparisonType);
            if (startIndex > -1 && startIndex + value.Length == s.Length)
            {
                return s.Substring(0, startIndex);
            }
            return s;
        }

        public static string FilterByRegex(this string s, string regex)
        {
            if (string.IsNullOrWhiteSpace(s) || string.IsNullOrWhiteSpace(regex))
            {
                return s;
            }

            // Every match is joined with nothing in between; an invalid pattern is swallowed and
            // gives an empty string.
            string result = string.Empty;
            try
            {
                MatchCollection matches = Regex.Matches(s, regex, RegexOptions.IgnoreCase);

                if (matches.Count == 0)
                {
                    return string.Empty;
                }
                foreach (Match match in matches)
                {
                    result += match.Value;
                }
            }
            catch (Exception)
            {
                
            }
            return result;
        }

        public static string AddSpaceBeforeUpperCase(this string s)
        {
            StringBuilder sb = new StringBuilder();
            // Each upper-case letter gets a space before it, so "MyValue" becomes "My Value"; Trim
            // removes the leading space caused by a capital first letter.
            foreach (char c in s)
            {
                if (Char.IsUpper(c))
                {
                    sb.Append(" ");
                }
                sb.Append(c);
            }
            return sb.ToString().Trim();
        }

        public static IEnumerable<string> Split(this string str, Func<char, bool> controller)
        {
            int nextPiece = 0;

            for (int c = 0; c < str.Length; c++)
            {
                if (controller(str[c]))
                {
                    // Separator characters are dropped, and neighbouring separators give empty
                    // pieces; the trailing piece is always returned, so "a," gives "a" and "".
                    yield return str.Substring(nextPiece, c - nextPiece);
                    nextPiece = c + 1;
                }
            }

            yield return str.Substring(nextPiece);
        }

        public static string TrimMatchingQuotes(this string input, char quote)
        {
            // Quotes are removed only when both ends match, and only one pair is removed.
            if ((input.Length >= 2) &&
                (input[0] == quote) && (input[input.Length - 1] == quote))
                return input.Substring(1, input.Length - 2);

            return input;
        }

        /// <summary>
        /// Encloses a string between quotes - defaults to double quotation marks
        /// </summary>
        /// <param name="s"></param>
        /// <param name="quote"></param>
        /// <returns></returns>
        public static string Quote(this string s, char quote = '\"')
        {
            return StringHelper.Quote(s, quote);
        }

        /// <summary>
        /// Base64 encodes the given string using UTF-8 encoding.
        /// </summary>
        /// <param name="s">String to encode</param>
        /// <returns>Base64 encoded string</returns>
        public static string ToBase64(this string s)
        {
            // A null string makes GetBytes throw; decoding uses UTF-8 as well so the two methods
            // round-trip.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// Base64 decode this string and return it as a string.
        /// </summary>
        public static string FromBase64(this string s)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }

        public static string ReplaceInvariant(this string s, string pattern, string replacement)
        {
            var dest = 0;
            var prev = 0;
            var curr = 0;
            var upperSource = s.ToUpper();
            var upperPattern = pattern.ToUpper();
            // The buffer grows by the most room that replacements could need: for s of length 10,
            // pattern of 2 and replacement of 5 that is (10/2)*3 = 15 extra characters.
            var len = (s.Length/pattern.Length)*(replacement.Length - pattern.Length);
            var chars = new char[s.Length + Math.Max(0, len)];
            // Search runs on culture-sensitive upper-case copies but copies characters from the
            // original, so this holds only while ToUpper keeps each string's length.
            while ((curr = upperSource.IndexOf(upperPattern, prev)) != -1)
            {
                for (var i = prev; i < curr; ++i)
                {
                    chars[dest++] = s[i];
                }
                for (var i = 0; i < replacement.Length; ++i)
                {
                    chars[dest++] = replacement[i];
                }
                prev = curr + pattern.Length;
            }
            // prev stays 0 only if nothing matched, so the original instance is returned.
            if (prev == 0)
            {
                return s;
            }
            for (var i = prev; i < s.Length; ++i)
            {
                chars[dest++] = s[i];
            }
            return new string(chars, 0, dest);
        }

        public static bool ContainsInvariant(this string s, [NotNull] string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Upper-casing with the invariant culture gives a case-insensitive test that does not
            // depend on the current culture.
            var first = s.ToUpperInvariant();
            var second = value.ToUpperInvariant();
            return first.Contains(second);
        }

        [DebuggerStepThrough]
        public static string Replace(this string str, string oldValue, string newValue, StringComparison comparisonType)
        {
            if (str == null)
                throw new ArgumentNullException("str");
            // An empty source returns before oldValue is checked, so a null oldValue only throws
            // when str has text.
            if (str.Length == 0)
                return str;
            if (oldValue == null)
                throw new ArgumentNullException("oldValue");
            if (oldValue.Length == 0)
                throw new ArgumentException("String cannot be of zero length.");

            StringBuilder resultStringBuilder = new StringBuilder(str.Length);

            // A null newValue acts like an empty one and removes each match.
            bool isReplacementNullOrEmpty = string.IsNullOrEmpty(newValue);

            const int valueNotFound = -1;
            int foundAt;
            int startSearchFromIndex = 0;
            while ((foundAt = str.IndexOf(oldValue, startSearchFromIndex, comparisonType)) != valueNotFound)
            {
                int charsUntilReplacment = foundAt - startSearchFromIndex;
                if (charsUntilReplacment != 0)
                {
                    //A piece of the source string between our replacements
                    resultStringBuilder.Append(str, startSearchFromIndex, charsUntilReplacment);
                }

                if (!isReplacementNullOrEmpty)
                {
                    resultStringBuilder.Append(newValue);
                }

                // Search goes on after the match, so replaced text is never searched again and
                // overlapping matches are not counted.
                startSearchFromIndex = foundAt + oldValue.Length;
                if (startSearchFromIndex == str.Length)
                {
                    //Search reached the end of the source string
                    return resultStringBuilder.ToString();
                }
            }

            //Rest of the source string need to be handled here
            int charsUntilStringEnd = str.Length - startSearchFromIndex;
            resultStringBuilder.Append(str, startSearchFromIndex, charsUntilStringEnd);

            return resultStringBuilder.ToString();
        }
    }
}
