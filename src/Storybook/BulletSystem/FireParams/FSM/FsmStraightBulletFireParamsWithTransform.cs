/*
 * PlayMaker-facing straight bullet settings. After the base fills the shared values, FillWrapped
 * adds speed, maximum distance and the two contact flags to one cached StraightBulletFireParams.
 */
namespace Storybook.BulletSystem.FireParams.FSM
{
    using HutongGames.PlayMaker;

    public class FsmStraightBulletFireParamsWithTransform : FSMBaseFireParams
    {
        public FsmFloat speed;
        public FsmFloat maxDistance;
        /// <summary>
        /// Both flags start true through PlayMaker's implicit bool conversion, and Reset restores
        /// true rather than null, so a reset still leaves a usable variable.
        /// </summary>
        public FsmBool destroyOnContact = true;
        public FsmBool stopOnDestroy = true;


        private StraightBulletFireParams mStraightBulletFireParam = new StraightBulletFireParams();

        public override void Reset()
        {
            base.Reset();

            speed = null;
            maxDistance = null;
            destroyOnContact = true;
            stopOnDestroy = true;
        }

        public override BaseFireParams FillWrapped()
        {
            // The cast holds because GetWrappedProperty returns the StraightBulletFireParams
            // instance.
            StraightBulletFireParams result = (StraightBulletFireParams)base.FillWrapped();
            result.speed = speed.Value;
            result.maxDistance = maxDistance.Value;
            result.destroyOnContact = destroyOnContact.Value;
            result.stopOnDestroy = stopOnDestroy.Value;

            return result;
        }

        protected override BaseFireParams GetWrappedProperty()
        {
            return mStraightBulletFireParam;
        }
    }


}
