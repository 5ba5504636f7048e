/*
 * Small string helpers for plural suffixes, punctuation, splitting and building field-mask query
 * strings.
 */
using System;
using System.Text;

namespace LAYER.Common
{
    public static class StringUtility
    {
        public static string PluralSuffix(int n)
        {
            // Only exactly 1 is singular; 0 and negative counts get "s".
            return 1 == n ? "" : "s";
        }

        public static string PluralSuffixY(int n)
        {
            return 1 == n ? "y" : "ies";
        }

        public static string DotOrColon(int n)
        {
            // Positive counts take a colon, and zero or negative counts take a period.
            return 0 < n ? ":" : ".";
        }

        public static string LastSplit(this string s, char c)
        {
            var values = s.Split(c);
            // For example "a/b/c" split on '/' returns "c"; with no separator the whole string
            // comes back.
            return 0 == values.Length ? null : values[values.Length - 1];
        }

        public static string FieldUpdateMaskQueryParameter(string[] fieldPaths)
        {
            if (fieldPaths == null)
            {
                return null;
            }

            var fieldMask = new StringBuilder();
            foreach (var value in fieldPaths)
            {
                // Values are appended unencoded; ["a","b"] gives
                // "updateMask.fieldPaths=a&updateMask.fieldPaths=b", and an empty array gives an
                // empty string.
                fieldMask.Append("updateMask.fieldPaths=" + value + "&");
            }
            return fieldMask.ToString().TrimEnd('&');
        }

        public static string FieldMaskQueryParameter(string[] fieldPaths)
        {
            if (fieldPaths == null)
            {
                return null;
            }

            var fieldMask = new StringBuilder();
            foreach (var value in fieldPaths)
            {
                fieldMask.Append("mask.fieldPaths=" + value + "&");
            }
            return fieldMask.ToString().TrimEnd('&');
        }
    }
}
