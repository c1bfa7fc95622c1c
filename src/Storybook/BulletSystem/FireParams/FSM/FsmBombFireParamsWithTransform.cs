/*
 * PlayMaker-facing bomb settings. After the base fills the shared origin, target and direction
 * values, FillWrapped copies launch angles, speed, explosion time and explosion options into one
 * cached BombFireParams.
 */
namespace Storybook.BulletSystem.FireParams.FSM
{
    using HutongGames.PlayMaker;

    public class FsmBombFireParamsWithTransform : FSMBaseFireParams
    {
        public FsmFloat desiredlaunchAngle;
        public FsmFloat maxLaunchAngle;
        public FsmFloat maxSpeed;
        public FsmFloat timeToExplode;
        public FsmBool explodeOnContact;
        public FsmFloat explosionScale;

        /// <summary>
        /// Every FillWrapped call returns this single instance, and each fill overwrites its
        /// fields.
        /// </summary>
        private BombFireParams mBombFireParams = new BombFireParams();

        public override void Reset()
        {
            base.Reset();

            desiredlaunchAngle = null;
            maxLaunchAngle = null;
            timeToExplode = null;
            explodeOnContact = null;
            explosionScale = null;
        }

        public override BaseFireParams FillWrapped()
        {
            // The cast relies on GetWrappedProperty returning this BombFireParams.
            BombFireParams result = (BombFireParams)base.FillWrapped();
            result.desiredlaunchAngle = desiredlaunchAngle.Value;
            result.maxLaunchAngle = maxLaunchAngle.Value;
            result.maxSpeed = maxSpeed.Value;
            result.timeToExplode = timeToExplode.Value;
            result.explodeOnContact = explodeOnContact.Value;
            result.explosionScale = explosionScale.Value;

            return result;
        }

        protected override BaseFireParams GetWrappedProperty()
        {
            return mBombFireParams;
        }
    }
}
