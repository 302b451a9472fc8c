/*
 * Dictionary lookup that returns the stored value, or the value type's default when the key is
 * missing.
 */
using System.Collections.Generic;

namespace Miremex
{
    public static class Extensions
    {
        public static T2 Get<T1, T2>(this Dictionary<T1, T2> dict, T1 key)
        {
            T2 value;
            if (dict.TryGetValue(key, out value))
                return value;

            return default(T2);
        }
    }
}
