namespace MiveVik.WpfCommon.Utils.Extensions
{
    /// <summary>
    /// Extension methods for strings and sequences.
    /// </summary>
    public static class CollectionExtensions
    {
        public static bool IsNullorEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// True for a null collection too.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
