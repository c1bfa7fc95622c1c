/*
 * Base ScriptableObject for transition rules. Init and Shutdown do nothing, and Evaluate always
 * returns false.
 */
using UnityEngine;

namespace Storybook
{
    public class TransitionRule : ScriptableObject
    {
        public virtual void Init()
        {
        }

        public virtual void Shutdown()
        {
        }

        public virtual bool Evaluate()
        {
            return false;
        }
    }
}
