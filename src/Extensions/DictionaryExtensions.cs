namespace GALMEZA.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds the value under the key, or replaces the value the key already has.
        /// </summary>
        public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }
    }
}
