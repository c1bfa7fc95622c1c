// Stand-in for ArrayMaker's ArrayListActions (ArrayMaker is absent): the base of actions that work on a PlayMakerArrayListProxy.
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    public abstract class ArrayListActions : FsmStateAction
    {
        /// <summary>The proxy found by the last SetUpArrayListProxyPointer.</summary>
        protected PlayMakerArrayListProxy proxy;

        /// <summary>Finds on go the proxy whose referenceName is nameReference (the first one when the name is empty); false when there is none.</summary>
        protected bool SetUpArrayListProxyPointer(GameObject go, string nameReference)
        {
            proxy = null;
            if (go == null)
            {
                return false;
            }
            foreach (PlayMakerArrayListProxy candidate in go.GetComponents<PlayMakerArrayListProxy>())
            {
                if (string.IsNullOrEmpty(nameReference) || candidate.referenceName == nameReference)
                {
                    proxy = candidate;
                    break;
                }
            }
            return proxy != null;
        }
    }
}
