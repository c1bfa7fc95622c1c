/*
 * Produces a formation's sounds from its module on every Update: a walk sound whose speed
 * parameter follows the first grounded character, jump and double-jump one-shots, and a landing
 * sound. Respawn and last-chance sounds come from event subscriptions. The owner sets
 * FormationModule and then calls InitializeVariables, which subscribes the respawn listeners and
 * looks up the brigade. Only after that can it call StartAudioInput, which needs the brigade, and
 * Update. Subclasses extend the initialization and override IsFalling to hold back the landing
 * sound.
 */
using UnityEngine;

namespace Storybook
{
	[System.Serializable]
	public class FormationAudioInput
	{
		[Header ("Components")]
		public SoundComponent soundComponent = null;
		
		/// <summary>
		/// The ground speed at which the walk speed parameter reaches 1. Speeds are clamped to the
		/// range 0 to maxWalkSpeed before they are divided by it.
		/// </summary>
		public float maxWalkSpeed = 0;

		[System.NonSerialized]
		protected FormationModule m_formationModule = null;
		public FormationModule FormationModule {set{m_formationModule = value;}}

		[System.NonSerialized]
		private Brigade m_brigade = null;

		/// <summary>
		/// The ground state seen on the previous Update, compared each frame to detect touchdown
		/// and takeoff.
		/// </summary>
		private bool m_previousOnGround = false;
		/// <summary>
		/// Armed on touchdown and kept armed until IsFalling reports false, so the landing sound
		/// can come a few frames after contact.
		/// </summary>
		private bool m_triggerLanding   = false;

		/// <summary>
		/// While false, the next Update starts the walk sound and sends it this formation's audio
		/// parameter.
		/// </summary>
		private bool m_walkConfigured = false;

		private ObjectId m_formationId = null;

		private ListenerMethod<RespawnType> m_onRespawnStartMethod = null;
		private ListenerMethod<RespawnType> m_onRespawnEndMethod = null;
		private ListenerMethod m_lastChanceEventMethod = null;

		[Header ("Formation Walk event")]
		public ObjectId walk = new ObjectId ("Walk", ObjectId.Usage.Animator);
		public ObjectId walkFormationParameterId = new ObjectId("WalkFormationParameterId", ObjectId.Usage.Animator);
		public ObjectId walkSpeedParameterId = new ObjectId("WalkSpeedParameterId", ObjectId.Usage.Animator);


		[Header ("Formation events")]
		public ObjectId changeFormation = new ObjectId ("Change formation", ObjectId.Usage.Animator);
		public ObjectId jump = new ObjectId ("Jump", ObjectId.Usage.Animator);
		public ObjectId doubleJump = new ObjectId ("Double jump", ObjectId.Usage.Animator);
		public ObjectId landing = new ObjectId ("Landing", ObjectId.Usage.Animator);
		public ObjectId respawn = new ObjectId ("Respawn", ObjectId.Usage.Animator);
		public ObjectId lastChance = new ObjectId ("Last chance", ObjectId.Usage.Animator);

		public float fallVSpeedThreshold = 0.1f;

		public FormationAudioInput()
		{
			m_onRespawnStartMethod = new ListenerMethod<RespawnType>( OnRespawnStart );
			m_onRespawnEndMethod = new ListenerMethod<RespawnType>( OnRespawnEnd );
			m_lastChanceEventMethod = new ListenerMethod( LastChanceEvent );
		}

		public void StartAudioInput(ObjectId formationId)
		{
			m_formationId = formationId;
			PlayChangeFormation ();
			// Resetting the flag makes the next ConfigureWalk send the parameter that matches the
			// new formation id.
			m_walkConfigured = false;

			m_brigade.SubscribeToLastChanceEvent (m_lastChanceEventMethod);
		}

		public virtual void EndAudioInput()
		{
			m_brigade.UnsubscribeFromLastChanceEvent (m_lastChanceEventMethod);
		}

		public virtual void InitializeVariables(bool recreateFormation)
		{
			if(recreateFormation == false)
			{
				MainRespawnSystem respawnSystem = MainRespawnSystem.Instance;
				if (respawnSystem != null)
				{
					respawnSystem.SubscribeToStartRespawn (m_onRespawnStartMethod);
					respawnSystem.SubscribeToEndRespawn (m_onRespawnEndMethod);
				}

				m_brigade = m_formationModule.Formation.GetFormationManager().brigade;
			}
		}

		public virtual void Update()
		{
			ConfigureWalk ();

			PlayWalk ();

			if(m_formationModule.IsJumpTriggered)
			{
				soundComponent.Play (jump);
			}

			if(m_formationModule.IsDoubleJumpTriggered)
			{
				soundComponent.Play (doubleJump);
			}

			bool onGround = m_formationModule.IsFormationOnGround();
			if (onGround != m_previousOnGround)
			{
				// Touching the ground arms the landing sound, and leaving it disarms the sound
				// before it plays.
				m_triggerLanding  = onGround;
				m_previousOnGround = onGround;
			}

			// The base IsFalling always returns false, so here the sound plays on the touchdown
			// frame. A subclass can delay it: with a threshold of 0.1 and a vertical speed of 0.5
			// it waits, then plays once and disarms.
			if(m_triggerLanding == true)
			{
				if(IsFalling() == false)
				{
					soundComponent.Play (landing);
					m_triggerLanding = false;
				}
			}
		}

		protected virtual void PlayChangeFormation()
		{
			if(!changeFormation.IsInvalid())
			{
				soundComponent.Play (changeFormation);
			}
		}

		protected virtual void PlayWalk()
		{
			int characterCount = m_formationModule.Formation.GetCharacterCount ();
			bool foundCharacterOnGround = false;
			for(int i=0; i<characterCount; ++i)
			{
				Character chara = m_formationModule.Formation.GetCharacterInSlot (i);
				if(chara.IsOnGround)
				{
					// Only the first grounded character in slot order is used. For example, with
					// maxWalkSpeed 4, a speed of 6 is clamped to 4 and gives 1, and a speed of 2
					// gives 0.5.
					float charaGroundSpeed = Mathf.Clamp (Mathf.Abs (chara.GroundRelativeSpeed.magnitude), 0, maxWalkSpeed);
					float walkSpeedNormalized = charaGroundSpeed / maxWalkSpeed;

					soundComponent.SetParameter (walk, walkSpeedParameterId, walkSpeedNormalized);

					foundCharacterOnGround = true;
					break;
				}
			}

			// When nobody is on the ground, the walk speed is set to 0 so the walk sound stops
			// following movement.
			if(foundCharacterOnGround == false)
			{
				soundComponent.SetParameter (walk, walkSpeedParameterId, 0);
			}
		}

		protected virtual bool IsFalling()
		{
			return false;
		}

		private void ConfigureWalk()
		{
			// Waits until the sound component reports that the walk event exists, then plays it
			// once and tags it with the formation's mapped parameter.
			if(m_walkConfigured == false && soundComponent.Exist(walk))
			{
				soundComponent.Play(walk);
				float formationId = GameDB.Instance.formationAudioMapping.GetAudioParameter( m_formationId );
				soundComponent.SetParameter(walk, walkFormationParameterId, formationId);
				m_walkConfigured = true;
			}
		}

		private void OnRespawnStart(RespawnType type)
		{
			// Zeroes the walk speed when a respawn starts. PlayWalk writes it again on the next
			// Update.
			soundComponent.SetParameter (walk, walkSpeedParameterId, 0);
		}

		private void OnRespawnEnd(RespawnType type)
		{
			// The respawn sound is only played for respawns caused by a death.
			if(type == RespawnType.DEATH)
			{
				soundComponent.Play (respawn);
			}
		}

		private void LastChanceEvent()
		{
			soundComponent.Play (lastChance);
		}
	}
}
