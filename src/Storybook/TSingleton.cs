using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Base of the scene singletons: the first instance to wake becomes Instance, which reads null
    /// again once that instance is destroyed.
    /// </summary>
    public class TSingleton<T> : MonoBehaviour where T : TSingleton<T>
    {
        private static T s_instance;

        public static T Instance
        {
            get { return s_instance; }
        }

        protected virtual void Awake()
        {
            if (s_instance == null)
            {
                s_instance = (T)this;
            }
        }
    }
}
