/*
 * String helpers that adjust a single leading or trailing space, split words at uppercase letters
 * and swap separator characters.
 */
using System.Text.RegularExpressions;
using System;
using System.Linq;

namespace LORRAVIA
{
    //Bunch of extension methods for strings go here.
    public static class StringExtension
    {
        /// <summary>
        /// Only one trailing space is replaced: "ab " gives "ab_" and "ab  " gives "ab _"; null or
        /// empty input gives an empty string.
        /// </summary>
        public static string ReplaceTrailingSpaceWithUnderscore(this string str)
        {
            if (string.IsNullOrEmpty(str) || str.Length == 0)
            {
                return string.Empty;
            }

            if (str[str.Length - 1] == ' ')
            {
                return str.Substring(0, str.Length - 1) + "_";
            }
            else
            {
                return string.Copy(str);
            }
        }

        /// <summary>
        /// Strings under two characters, including " " and "a", return empty; otherwise only one
        /// leading space is removed.
        /// </summary>
        public static string RemovePrecedingSpace(this string str)
        {
            if (string.IsNullOrEmpty(str) || str.Length < 2)
            {
                return string.Empty;
            }

            if (str.StartsWith(" "))
            {
                return str.Substring(1);
            }
            else
            {
                return string.Copy(str);
            }
        }

        public static string SeparateWordsWithUpperCase(this string phrase, string new_separator = " ")
        {
            if (string.IsNullOrEmpty(phrase) || string.IsNullOrEmpty(new_separator))
            {
                return phrase;
            }

            // Splits before every uppercase letter except the first character, so "MaxValue" gives
            // "Max Value" and "ABC" gives "A B C".
            var words = System.Text.RegularExpressions.Regex.Split(phrase, @"(?<!^)(?=[A-Z])");

            return string.Join(new_separator, words);
        }

        public static string ReplaceSeparator(this string phrase, string new_separator, params char[] separators)
        {
            if (string.IsNullOrEmpty(phrase) || string.IsNullOrEmpty(new_separator) || separators == null || !separators.Any())
            {
                return phrase;
            }

            // Adjacent separators produce empty parts, so "a,,b" with "-" becomes "a--b".
            var words = phrase.Split(separators);

            return string.Join(new_separator, words);
        }
    }
}
