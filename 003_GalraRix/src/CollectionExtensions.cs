using System.Collections.Generic;

namespace GalraRix
{
    internal static class CollectionExtensions
    {
        public static bool IsNotNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection != null && collection.Count > 0;
        }
    }
}
