/*
 * PlayMaker-facing acid bullet settings. After the base fills the shared origin, target and
 * direction values, FillWrapped copies timer, damage interval, distance, speed and scale into one
 * cached AcidFireParams and returns it.
 */
namespace Storybook.BulletSystem.FireParams.FSM
{
    using HutongGames.PlayMaker;

    public class FsmAcidFireParamsWithTransform : FSMBaseFireParams
    {
        public FsmFloat timer;
        public FsmFloat damageTimeInterval;
        public FsmFloat maxDistance;
        public FsmFloat speed;
        /// <summary>
        /// Defaults to 1 through PlayMaker's implicit float conversion, but Reset sets it to null
        /// instead.
        /// </summary>
        public FsmFloat scale = 1f;

        private AcidFireParams mAcidFireParameter = new AcidFireParams();

        public override void Reset()
        {
            base.Reset();

            timer = null;
            damageTimeInterval = null;
            maxDistance = null;
            speed = null;
            scale = null;
        }

        public override BaseFireParams FillWrapped()
        {
            // The cast holds because GetWrappedProperty returns the AcidFireParams instance.
            AcidFireParams result = (AcidFireParams)base.FillWrapped();
            result.timer = this.timer.Value;
            result.damageTimeInterval = this.damageTimeInterval.Value;
            result.maxDistance = this.maxDistance.Value;
            result.speed = this.speed.Value;
            result.scale = scale.Value;

            return result;
        }

        protected override BaseFireParams GetWrappedProperty()
        {
            return mAcidFireParameter;
        }
    }
}
