/*
 * Helpers that add or strip one pair of surrounding double quotes.
 */
namespace K {
    using System;


    public static class Strings {
        /// <summary>
        /// Input must have at least two characters; shorter strings throw.
        /// </summary>
        public static string RemoveFirstLast(string inStr)
        { return inStr.Substring(1, inStr.Length - 2); }

        /// <summary>
        /// The length check keeps a lone quote from counting as wrapped.
        /// </summary>
        public static bool IsDoubleQuoteWrapper(string inStr)
        { return inStr.Length >= 2 && inStr.StartsWith("\"") && inStr.EndsWith("\""); }

        public static string UnwrapDoubleQuotes(string inStr)
        {
            if (IsDoubleQuoteWrapper(inStr))
            {
                // Strips only one layer, so ""a"" becomes "a".
                return RemoveFirstLast(inStr);
            }
            return inStr;
        }

        public static string WrapDoubleQuotes(string inStr)
        { return '"' + inStr + '"'; }
    } //class Strings
} //namespace K
