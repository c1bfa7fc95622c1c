/*
 * Converts PlayMaker variables into a CharacterBulletFireParams for a bullet tied to a character.
 * FillWrapped first lets the base class write the shared origin, target and direction settings
 * into the single cached instance returned by GetWrappedProperty. It then adds the owner character
 * and the gravity-scale options. The same instance is returned on every call, so a value that is
 * not rewritten carries over from the previous call, such as the followed character when no owner
 * is set.
 */
using HutongGames.PlayMaker;
using Storybook.BulletSystem.FireParams;
using Storybook.BulletSystem.FireParams.FSM;
using UnityEngine;

namespace Assets.src.BulletSystem.FireParams.FSM
{
    public class FsmCharacterBulletFireParams : FSMBaseFireParams
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Note("The GameObject owner of theCharacter .")]
        public FsmGameObject CharaOwner;

        public FsmBool SetGravityScaleOnEnable;
        public FsmFloat NewGravityScale;
        public FsmFloat TimeToResetGravityScale;

        private CharacterBulletFireParams mCharacterBulletFireParams = new CharacterBulletFireParams();

        public override void Reset()
        {
            base.Reset();

            CharaOwner = null;
            SetGravityScaleOnEnable = null;
            NewGravityScale = null;
            TimeToResetGravityScale = null;
        }

        protected override BaseFireParams GetWrappedProperty()
        {
            return mCharacterBulletFireParams;
        }

        public override BaseFireParams FillWrapped()
        {
            CharacterBulletFireParams result = (CharacterBulletFireParams)base.FillWrapped();

            GameObject owner = CharaOwner.Value;
            if (owner == null)
            {
                Debug.LogError("No Owner selected!");
            }
            else
            {
                // Assigning CharacterToFollow also sets originTransform to the character's
                // transform, replacing whatever origin the base call just wrote.
                result.CharacterToFollow = owner.GetComponent<Storybook.Character>();
            }

            result.SetGravityScaleOnEnable = SetGravityScaleOnEnable.Value;
            result.NewGravityScale = NewGravityScale.Value;
            result.TimeToResetGravityScale = TimeToResetGravityScale.Value;

            return result;
        }
    }
}
