using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace LORRAVIA
{
    public static class StringExtension
    {
        /// <summary>
        /// Returns a new string with the trailing space replaced by underscore
        /// </summary>
        public static string ReplaceTrailingSpaceWithUnderscore(this string str)
        {
            // Null or empty input gives an empty string, never null.
            if (String.IsNullOrEmpty(str) || str.Length == 0)
            {
                return String.Empty;
            }
            if (str[str.Length - 1] != ' ')
            {
                return String.Copy(str);
            }
            // Only the last character is replaced: "ab  " becomes "ab _".
            return str.Substring(0, str.Length - 1) + "_";
        }

        /// <summary>
        /// Returns a new string with the preceding space removed
        /// </summary>
        public static string RemovePrecedingSpace(this string str)
        {
            // Null or empty input gives an empty string, never null.
            if (String.IsNullOrEmpty(str))
            {
                return String.Empty;
            }
            if (!str.StartsWith(" "))
            {
                return String.Copy(str);
            }
            return str.Substring(1);
        }

        /// <summary>
        /// Returns a new string with the space separator added to words that begins with an upper case character
        /// </summary>
        /// <param name="phrase">The string to format</param>
        /// <param name="new_separator">The separator to add between words</param>
        public static string SeparateWordsWithUpperCase(this string phrase, string new_separator = " ")
        {
            // A null or empty phrase is returned as is, so null stays null.
            if (String.IsNullOrEmpty(phrase) || String.IsNullOrEmpty(new_separator))
            {
                return phrase;
            }
            // Splits before each upper-case letter except at the start: "StageFactor" gives "Stage
            // Factor", and "RFCValue" gives "R F C Value".
            var words = Regex.Split(phrase, @"(?<!^)(?=[A-Z])");
            return String.Join(new_separator, words);
        }

        public static string ReplaceSeparator(this string phrase, string new_separator, params char[] separators)
        {
            if (String.IsNullOrEmpty(phrase) || String.IsNullOrEmpty(new_separator) || separators == null || !separators.Any())
            {
                return phrase;
            }
            // Adjacent separators leave empty entries, so "a,,b" joined with "-" becomes "a--b".
            string[] words = phrase.Split(separators);
            return string.Join(new_separator, words);

        }
    }
}
