/*
 * Small helpers: strings to Uri or Base64 bytes, and a subarray search that compares elements with
 * the type's default equality.
 */
using System;
using System.Collections.Generic;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    public static class Extensions
    {
        public static Uri AsUri(this string uri) => new Uri(uri);

        public static byte[] DecodeFromBase64(this string base64) => Convert.FromBase64String(base64);

        /// <summary>
        /// The index where the pattern first stands in the array at or after startIndex, or -1.
        /// </summary>
        public static int IndexOf<T>(this T[] source, T[] pattern, int startIndex = 0)
        {
            var comparer = EqualityComparer<T>.Default;
            // The bound keeps i + j inside source: for a source of length 5 and a pattern of
            // length 2, i runs from 0 to 3. An empty pattern matches at startIndex, and a pattern
            // longer than the source gives -1.
            for (int i = startIndex; i <= source.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && comparer.Equals(source[i + j], pattern[j]))
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
