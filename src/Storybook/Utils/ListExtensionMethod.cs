using System.Collections.Generic;

namespace Storybook.Utils
{
    public static class ListExtensionMethod
    {
        /// <summary>
        /// Puts the list in a random order in place (Fisher-Yates), drawing from UnityEngine.Random.
        /// </summary>
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; --i)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }
}
