/*
 * Plays hit sounds for one character when it takes damage, and keeps them silent while a respawn
 * is running. Start registers a damage listener on the character and start/end listeners on the
 * respawn system singleton, and OnDestroy removes those same listener objects. The respawn
 * callbacks only toggle a flag, which the damage handler checks before it plays anything.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
	public class CharacterAudioInput : MonoBehaviour
	{
		[Header ("Components")]
		[SerializeField]
		private SoundComponent soundComponent = null;
		[SerializeField]		
		private Character character = null;

		[Header ("Events")]
		[SerializeField]
		private ObjectId hit = new ObjectId("Hit", ObjectId.Usage.Animator);
		[SerializeField]
		private ObjectId testudoHit = new ObjectId("Testudo hit", ObjectId.Usage.Animator);
		[SerializeField]
		private ObjectId voiceHit = new ObjectId("Voice hit", ObjectId.Usage.Animator);

		/// <summary>
		/// The listener wrappers are kept in fields so that OnDestroy unsubscribes the same
		/// instances that Start subscribed.
		/// </summary>
		private ListenerMethod<RespawnType> m_onRespawnStartMethod = null;
		private ListenerMethod<RespawnType> m_onRespawnEndMethod = null;

		/// <summary>
		/// True from the respawn start callback until the end callback. Any damage received during
		/// that time plays no sound.
		/// </summary>
		private bool m_respawnInProgress = false;

		// --------------------- Methods ---------------------

		private void Start()
		{
			m_onRespawnStartMethod = new ListenerMethod<RespawnType>( OnRespawnStart );
			m_onRespawnEndMethod = new ListenerMethod<RespawnType>( OnRespawnEnd );

			if(character != null)
			{
				character.damageReceivedEvent.damageEvent.AddListener( OnDamageReceivedEvent );
			}

			MainRespawnSystem respawnSystem = MainRespawnSystem.Instance;
			if (respawnSystem != null)
			{
				respawnSystem.SubscribeToStartRespawn (m_onRespawnStartMethod);
				respawnSystem.SubscribeToEndRespawn (m_onRespawnEndMethod);
			}
		}

		private void OnDestroy()
		{
			if (character != null)
			{
				character.damageReceivedEvent.damageEvent.RemoveListener( OnDamageReceivedEvent );
			}

			MainRespawnSystem respawnSystem = MainRespawnSystem.Instance;
			if (respawnSystem != null)
			{
				respawnSystem.UnsubscribeToStartRespawn (m_onRespawnStartMethod);
				respawnSystem.UnsubscribeToEndRespawn (m_onRespawnEndMethod);
			}
		}

		private void OnDamageReceivedEvent(EventParameters parameters)
		{
			if (!m_respawnInProgress)
			{
				// A Testudo brigade gets its own impact sound instead of the normal hit sound. The
				// voice cue below plays in both cases.
				if (character.BelongingBrigade.IsTestudo)
				{
					soundComponent.Play(testudoHit);
				}
				else
				{
					soundComponent.Play(hit);
				}

				soundComponent.Play( voiceHit );
			}
		}

		private void OnRespawnStart(RespawnType type)
		{
			m_respawnInProgress = true;
		}

		private void OnRespawnEnd(RespawnType type)
		{
			m_respawnInProgress = false;
		}
	}
}
