// Stand-in for Odin's extension methods (Sirenix.Utilities): a plain stand-in, not Sirenix's code.
using System;
using System.Collections.Generic;

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
            return source;
        }

        public static void AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> range)
        {
            hashSet.UnionWith(range);
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullOrWhitespace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }
    }
}
