/*
 * Supplies small string helpers, each walking the characters in a simple loop.
 */
using System;

namespace QRCoder
{
    internal static class String40Methods
    {
        public static bool IsNullOrWhiteSpace(string value)
        {
            // Null and empty input both return true; for an empty string the loop never runs.
            if (value == null)
                return true;
            for (int i = 0; i < value.Length; i++)
            {
                if (!Char.IsWhiteSpace(value[i]))
                    return false;
            }
            return true;
        }

        public static string ReverseString(string str)
        {
            var charArray = str.ToCharArray();
            char[] reversedArray = new char[charArray.Length];
            int index = 0;

            // Copies UTF-16 code units from back to front, so "abc" becomes "cba"; a null input
            // throws at ToCharArray.
            for (int i = str.Length - 1; i > -1; i--)
            {
                reversedArray[index] = charArray[i];
                index++;
            }

            return new string(reversedArray);
        }

        public static bool IsAllDigit(string str)
        {
            foreach (var item in str)
            {
                // Char.IsDigit accepts any Unicode decimal digit, not only 0 to 9, and an empty
                // string returns true.
                if (!Char.IsDigit(item))
                {
                    // The text contains not only digits
                    return false;
                }
            }
            return true;
        }
    }
}
