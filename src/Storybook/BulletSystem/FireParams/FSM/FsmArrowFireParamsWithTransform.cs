/*
 * PlayMaker-facing arrow settings. After the base fills the shared values, FillWrapped adds speed
 * and maximum distance to one cached ArrowFireParams, so every call rewrites and returns the same
 * object.
 */
namespace Storybook.BulletSystem.FireParams.FSM
{
    using HutongGames.PlayMaker;

    public class FsmArrowFireParamsWithTransform : FSMBaseFireParams
    {
        public FsmFloat speed;
        public FsmFloat maxDistance;

        private ArrowFireParams mArrowFireParams = new ArrowFireParams();

        public override void Reset()
        {
            base.Reset();

            speed = null;
            maxDistance = null;
        }

        public override BaseFireParams FillWrapped()
        {
            // The cast holds because GetWrappedProperty returns an ArrowFireParams.
            ArrowFireParams result = (ArrowFireParams)base.FillWrapped();
            result.speed = speed.Value;
            result.maxDistance = maxDistance.Value;

            return result;
        }

        protected override BaseFireParams GetWrappedProperty()
        {
            return mArrowFireParams;
        }
    }
}
