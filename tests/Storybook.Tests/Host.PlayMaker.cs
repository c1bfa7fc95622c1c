using HutongGames.PlayMaker;
using UnityEngine;

namespace Storybook.Tests
{
    internal static partial class Host
    {
        /// <summary>
        /// Lays out an FSM on owner as an FSM asset would: the start state "Act" runs the actions,
        /// and each named event leads from it to an empty state of the same name. It starts with
        /// the next frame.
        /// </summary>
        public static PlayMakerFSM Fsm(GameObject owner, FsmStateAction[] actions, params string[] exits)
        {
            PlayMakerFSM fsm = owner.AddComponent<PlayMakerFSM>();
            FsmState act = fsm.Fsm.AddState("Act", actions);
            foreach (string exit in exits)
            {
                fsm.Fsm.AddState(exit);
                act.AddTransition(exit, exit);
            }
            return fsm;
        }

        public static PlayMakerFSM Fsm(FsmStateAction action, params string[] exits)
        {
            return Fsm(new GameObject("FsmOwner"), new[] { action }, exits);
        }

        /// <summary>An owner-default field naming a given object.</summary>
        public static FsmOwnerDefault Target(GameObject go)
        {
            return new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = go };
        }

        public static GameObject At(string name, float x, float y = 0.0f, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = new Vector3(x, y, 0.0f);
            return go;
        }
    }
}
