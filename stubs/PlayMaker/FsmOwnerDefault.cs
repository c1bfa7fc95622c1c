// Stand-in for PlayMaker's FsmOwnerDefault (PlayMaker is absent): the FSM's own GameObject or a given one.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public enum OwnerDefaultOption
    {
        UseOwner = 0,
        SpecifyGameObject = 1,
    }

    [Serializable]
    public class FsmOwnerDefault
    {
        [SerializeField]
        private OwnerDefaultOption ownerOption;

        [SerializeField]
        private FsmGameObject gameObject = new FsmGameObject();

        public OwnerDefaultOption OwnerOption
        {
            get { return ownerOption; }
            set { ownerOption = value; }
        }

        /// <summary>The game object used with OwnerDefaultOption.SpecifyGameObject.</summary>
        public FsmGameObject GameObject
        {
            get { return gameObject; }
            set { gameObject = value; }
        }
    }
}
