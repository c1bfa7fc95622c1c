/*
 * Holds a technique identifier with hit and expiry times; Reset sets all three to zero.
 */
namespace Storybook
{
    public class TimedAttackTechnique
    {
        public int techniqueUID;
        public float hitTime;
        public float expireTime;

        public void Reset()
        {
            techniqueUID = 0;
            hitTime = 0.0f;
            expireTime = 0.0f;
        }

    };
}
