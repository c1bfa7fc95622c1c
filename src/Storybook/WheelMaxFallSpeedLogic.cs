using System;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Limits the downward speed of the wheel and its characters to maxFallSpeed, with no effect on
    /// upward or horizontal motion.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Handles maximum fall speed for wheel formation.
    /// </summary>
    public class WheelMaxFallSpeedLogic
    {
        /// <summary>
        /// The wheel body.
        /// </summary>
        private Rigidbody2D m_wheelBody;

        /// <summary>
        /// The maximum fall impulse.
        /// </summary>
        private Vector2     m_maxFallImpulse = new Vector2();

        #pragma warning disable 1591
        public float maxFallSpeed   = 20.0f;
        #pragma warning restore 1591

        /// <summary>
        /// Setups the logic.
        /// </summary>
        /// <param name="wheelFormation">The wheel formation.</param>
        public void SetupLogic(WheelFormation wheelFormation)
        {
            m_wheelBody = wheelFormation.wheelConfiguration.GetWheelBody();
        }

        /// <summary>
        /// Fixed update.
        /// </summary>
        /// <param name="formation">The formation.</param>
        public void FixedUpdate(IFormation formation)
        {
            Vector2 wheelVelocity = m_wheelBody.velocity;

            if (wheelVelocity.y < -maxFallSpeed)
            {
                // An impulse of mass times the velocity gap sets the vertical speed to exactly
                // -maxFallSpeed; e.g. falling at -26 with a limit of 20 gives +6.
                m_maxFallImpulse.Set(0.0f, -maxFallSpeed - m_wheelBody.velocity.y);
                m_wheelBody.AddForce(m_maxFallImpulse * m_wheelBody.mass, ForceMode2D.Impulse);

                int characterCount = formation.GetCharacterCount();
                for (int charSlot = 0; charSlot < characterCount; charSlot++)
                {
                    Character character = formation.GetCharacterInSlot(charSlot);
                    Rigidbody2D currentModelBody = character.RigidBody;

                    // Each character is clamped on its own speed, since it may not match the wheel
                    // body's.
                    m_maxFallImpulse.Set(0.0f, -maxFallSpeed - currentModelBody.velocity.y);
                    currentModelBody.AddForce(m_maxFallImpulse * currentModelBody.mass, ForceMode2D.Impulse);
                }
            }
        }
    }
}
