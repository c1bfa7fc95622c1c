/*
 * Animates the alpha (w) of a material's _color property each frame, starting from the value found
 * in Awake: held steady, pulsed by a sine, or flickered toward random targets.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Storybook
{
	public class LightAnimation : MonoBehaviour
	{
		public enum AttenuanceAnimation { STATIC, SINUSOIDAL, FLICKERING };

		public AttenuanceAnimation attenuanceAnimation;
		public float attenuanceAnimationSpeed = 1.0f;
		public float attenuanceAnimationWeight = 0.5f;

		float m_attenuance = 1.0f;
		float m_animatedAttenuance = 1.0f;
		float m_targetAttenuance;
		float m_animationTimer;
		MaterialProperties.MaterialProp m_colorProp;

		private void Awake()
		{
			MaterialProperties materialProperties = GetComponent<MaterialProperties>();
			m_colorProp = materialProperties.GetProperty( new ObjectId( "_color", ObjectId.Usage.Shader ) );

			m_attenuance = m_animatedAttenuance = m_colorProp.propValue.w;

			// Random start phase, so lights with equal settings do not pulse in step.
			m_animationTimer = Random.Range( 0.0f, 100.0f );
		}

		private void Update()
		{
			switch ( attenuanceAnimation )
			{
				case AttenuanceAnimation.STATIC:
					m_animatedAttenuance = m_attenuance;
					break;
				case AttenuanceAnimation.SINUSOIDAL:
					m_animationTimer += attenuanceAnimationSpeed * Time.deltaTime;
					// Pulses between attenuance*(1-weight) and attenuance; for example, base 0.8
					// and weight 0.5 give values from 0.4 to 0.8.
					m_animatedAttenuance = m_attenuance * (1.0f - attenuanceAnimationWeight + (Mathf.Sin( m_animationTimer ) * 0.5f + 0.5f) * attenuanceAnimationWeight);
					if ( m_animatedAttenuance < 0.0f )
					{
						m_animatedAttenuance = 0.0f;
					}
					else if ( m_animatedAttenuance > 1.0f )
					{
						m_animatedAttenuance = 1.0f;
					}
					break;
				case AttenuanceAnimation.FLICKERING:
					m_animationTimer += attenuanceAnimationSpeed * Time.deltaTime;
					// A new target is picked once the timer passes (10-speed)/60. Speed 4 gives
					// 0.1, which is reached after 0.025 s. Speed 10 or more picks a new target
					// every frame.
					float attenuanceAnimationSpeedInv = 10.0f - attenuanceAnimationSpeed;
					if ( m_animationTimer > attenuanceAnimationSpeedInv / 60.0f )
					{
						m_animationTimer = 0.0f;
						m_targetAttenuance = m_attenuance * (1.0f - attenuanceAnimationWeight + Random.Range( 0.0f, attenuanceAnimationWeight ));
						if ( m_targetAttenuance < 0.0f )
						{
							m_targetAttenuance = 0.0f;
						}
						else if ( m_targetAttenuance > 1.0f )
						{
							m_targetAttenuance = 1.0f;
						}
					}

					// Moves 0.01 per frame toward the target and snaps to it when closer than
					// that, so the fade rate depends on frame rate.
					const float attenuanceAnimationStep = 1.0f / 100.0f;
					if ( m_animatedAttenuance + attenuanceAnimationStep < m_targetAttenuance )
					{
						m_animatedAttenuance += attenuanceAnimationStep;
					}
					else if ( m_animatedAttenuance - attenuanceAnimationStep > m_targetAttenuance )
					{
						m_animatedAttenuance -= attenuanceAnimationStep;
					}
					else
					{
						m_animatedAttenuance = m_targetAttenuance;
					}

					break;
			}

			m_colorProp.propValue.w = m_animatedAttenuance;
		}
	}
}
