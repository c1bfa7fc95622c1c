/*
 * Plays a sound for each pyramid skill game and feeds the game's outcome into that sound.
 * InitializeVariables resolves the pyramid module, subscribes SkillGameEvent to the controller's
 * skill game logic and clears the cached sound. Activation picks the sound mapped to the special
 * and starts it in the idle state. Deactivation writes success or failure into that same sound,
 * and EndAudioInput stops it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
	/// <summary>
	/// Pyramid implementation of the FormationAudioInput class.
	/// </summary>
	[Serializable]
	public class PyramidAudioInput : FormationAudioInput
	{
		/// <summary>
		/// Each entry ties a special to the sound event started when that special's skill game
		/// activates; only the first entry whose special matches is used.
		/// </summary>
		[Header("Pyramid events")]
		public List<SpecialAudioMappingItem> specialAudioMappingList;

		/// <summary>
		/// Sound parameter that carries the game result; it receives one of the three values below
		/// on the cached sound event.
		/// </summary>
		public ObjectId gameResultParameterId = new ObjectId("Result parameter Id", ObjectId.Usage.Animator);

		public float gameResultIdleParameterValue = 2;

		public float gameResultSucceedParameterValue = 1;

		/// <summary>
		/// Stays at the language default of zero unless set in the inspector, next to 2 for idle
		/// and 1 for success.
		/// </summary>
		public float gameResultFailedParameterValue;

		[NonSerialized]
		private ListenerMethod<ObjectId, SkillGameLogic.SkillGameState> m_skillGameEventMethod;

		/// <summary>
		/// Sound event of the current skill game; null until an activation finds a match, and reset
		/// to null by InitializeVariables.
		/// </summary>
		private ObjectId m_cachedSoundEventId;

		private PyramidModule m_pyramidModule;

		public PyramidAudioInput()
		{
			m_skillGameEventMethod = new ListenerMethod<ObjectId, SkillGameLogic.SkillGameState>(SkillGameEvent);
		}

		public override void EndAudioInput()
		{
			base.EndAudioInput();

			// Stops only when an activation has cached a sound and its id is valid.
			if (m_cachedSoundEventId != null && !m_cachedSoundEventId.IsInvalid())
			{
				soundComponent.Stop(m_cachedSoundEventId);
			}
		}

		public override void InitializeVariables(bool recreateFormation)
		{
			base.InitializeVariables(recreateFormation);

			m_pyramidModule = m_formationModule as PyramidModule;

			// Subscription is skipped while the formation is being recreated; the module reference
			// above is refreshed either way.
			if(!recreateFormation)
			{
				PyramidFormation pyramidFormation = m_pyramidModule.Formation as PyramidFormation;
				PyramidController pyramidController = pyramidFormation.GetFormationController() as PyramidController;

				pyramidController.skillGameLogic.SubscribeToSkillGameEvent(m_skillGameEventMethod);
			}

			m_cachedSoundEventId = null;
		}

		private void SkillGameEvent(ObjectId specialId, SkillGameLogic.SkillGameState skillGameState)
		{
			switch (skillGameState)
			{
				case SkillGameLogic.SkillGameState.ACTIVATION:
					// If no entry matches, nothing plays and the cached id keeps its previous
					// value.
					foreach (SpecialAudioMappingItem specialAudioMappingItem in specialAudioMappingList)
					{
						if (specialAudioMappingItem.specialId == specialId)
						{
							m_cachedSoundEventId = specialAudioMappingItem.soundEventId;
							// The parameter is set before Play so the sound starts in the idle
							// state.
							soundComponent.SetParameter(m_cachedSoundEventId, gameResultParameterId, gameResultIdleParameterValue);
							soundComponent.Play(m_cachedSoundEventId);
							break;
						}
					}
					break;
				case SkillGameLogic.SkillGameState.DEACTIVATION:
					// Without a matched activation there is no sound to update.
					if (m_cachedSoundEventId != null)
					{
						if (m_pyramidModule.IsGameSucceed())
						{
							soundComponent.SetParameter(m_cachedSoundEventId, gameResultParameterId, gameResultSucceedParameterValue);
						}

						// Both checks run, so if both report true, the failed value is set last
						// and is the one that remains.
						if (m_pyramidModule.IsGameFailed())
						{
							soundComponent.SetParameter(m_cachedSoundEventId, gameResultParameterId, gameResultFailedParameterValue);
						}
					}
					break;
				default:
					break;
			}
		}

		[Serializable]
		public class SpecialAudioMappingItem
		{
			public ObjectId specialId = new ObjectId("Special Id", ObjectId.Usage.Animator);

			public ObjectId soundEventId = new ObjectId("SoundEvent Id", ObjectId.Usage.Animator);
		}
	}
}
