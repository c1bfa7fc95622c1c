// Store public properties of CharacterCollisionInfo class into variables.

using UnityEngine;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Character)]
    [Tooltip("Store public properties of CharacterCollisionInfo class into variables.")]
	public class GetCharacterCollisionInfo : FsmStateAction
	{	
		[RequiredField]
        [CheckForComponent(typeof(CharacterCollisionInfo))]
        [Tooltip("The GameObject with the CharacterCollisionInfo component.")]
        public FsmOwnerDefault gameObject;

        [Tooltip("Variable to store the CharacterCollisionInfo.IsOnGround property.")]
		[UIHint(UIHint.Variable)]
		public FsmBool storeIsOnGround;

        [Tooltip("Variable to store the CharacterCollisionInfo.IsOnWallLeft property.")]
        [UIHint(UIHint.Variable)]
        public FsmBool storeIsOnWallLeft;

        [Tooltip("Variable to store the CharacterCollisionInfo.IsOnWallRight property.")]
        [UIHint(UIHint.Variable)]
        public FsmBool storeIsOnWallRight;

        [Tooltip("Repeat every frame while the state is active.")]
        public bool everyFrame;

        #region variables
        /// <summary>
        /// Cached in OnEnter so the per-frame updates avoid repeating the GetComponent lookup.
        /// </summary>
        private CharacterCollisionInfo characterCollisionInfo;
        #endregion



        public override void Reset()
        {
            gameObject = null;
            storeIsOnGround = null;
            storeIsOnWallLeft = null;
            storeIsOnWallRight = null;
            everyFrame = false;
            characterCollisionInfo = null;
        }

		public override void OnEnter()
		{
            // The component is looked up once per state entry on the resolved target. A different
            // target only takes effect the next time the state is entered.
            characterCollisionInfo = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<CharacterCollisionInfo>();	
			GetProperties();
			
			// Without everyFrame the three flags are copied once and the action finishes.
			// Otherwise OnUpdate recopies them every frame so they follow the character's
			// contacts.
			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			GetProperties();
		}

        /// <summary>
        /// Writes all three flags on each call: ground, left wall and right wall. It is virtual, so
        /// a subclass can replace or extend what is copied.
        /// </summary>
        protected virtual void GetProperties()
        {
            storeIsOnGround.Value = characterCollisionInfo.IsOnGround;
            storeIsOnWallLeft.Value = characterCollisionInfo.IsOnWallLeft;
            storeIsOnWallRight.Value = characterCollisionInfo.IsOnWallRight;
        }
	}
}
