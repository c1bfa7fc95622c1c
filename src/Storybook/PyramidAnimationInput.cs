/*
 * Feeds a pyramid formation's state into one character's animator during LateUpdate: depth order,
 * facing side, whether the character holds the top slot, and the success and failure flags. The
 * module is cast from the formation module when input is enabled. LateUpdate skips paused or
 * inactive characters, and after CheckDead it also skips dead ones.
 */
using UnityEngine;

namespace Storybook
{
	[System.Serializable]
	public class PyramidAnimationInput : BrigadeAnimationInput
	{
		PyramidModule m_pyramidModule = null;

		[Header("Pyramid Options")]
		public ObjectId topCharaFloatParam = new ObjectId("Top Chara float Param", ObjectId.Usage.Animator);
		public ObjectId succeedBoolParam = new ObjectId("Succeed Bool Param", ObjectId.Usage.Animator);
		public ObjectId failBoolParam = new ObjectId("Fail Bool Param", ObjectId.Usage.Animator);

		protected override void OnAnimationInputEnabled ()
		{
			m_pyramidModule = m_formationModule as PyramidModule;
			base.OnAnimationInputEnabled ();
		}

		/// <summary>
		/// For a right-facing character, depth grows with slot index. For a left-facing one, base
		/// slots are reversed, top slots count down from characterCount-2, and any later slot sits
		/// at characterCount-1. For example, with base 3, top 2, 6 characters and an offset of 0.1:
		/// slot 0 gets 0.2, slot 2 gets 0, slot 3 gets 0.4, slot 4 gets 0.3 and slot 5 gets 0.5.
		/// </summary>
		protected override void ConfigureRenderingOrder ()
		{
			if (character != null)
			{
				int characterCount = m_pyramidModule.Formation.GetCharacterCount ();

				Vector3 pos = character.transform.localPosition;
				if (character.GetCharacterSide == CharacterSide.RIGHT)
				{
					pos.z = m_charaFormationModule.PositionInsideFormation * characterZOffset;
				}
				else
				{
					int baseCharaCount = m_pyramidModule.GetBaseCharaCount ();
					int topCharaCount = baseCharaCount + m_pyramidModule.GetTopCharaCount ();
					if (m_charaFormationModule.PositionInsideFormation < baseCharaCount)
					{
						pos.z = ((baseCharaCount - 1) - m_charaFormationModule.PositionInsideFormation) * characterZOffset;
					}
					else if (m_charaFormationModule.PositionInsideFormation < topCharaCount)
					{
						pos.z = ((characterCount - 2) - (m_charaFormationModule.PositionInsideFormation - baseCharaCount)) * characterZOffset;
					}
					else
					{
						pos.z = (characterCount - 1) * characterZOffset;
					}
				}

				// The last slot is pulled to depth 0 unless the module asks for the top character
				// to stay behind.
				if (m_charaFormationModule.PositionInsideFormation == (characterCount - 1) && m_pyramidModule.TopCharaBack == false)
				{
					pos.z = 0;
				}

				character.transform.localPosition = pos;
			}
		}

		private void LateUpdate ()
		{
			if (character.IsPaused || character.gameObject.activeInHierarchy == false)
			{
				return;
			}

			CheckDead ();

			if (!character.IsDead)
			{
				ConfigureRenderingOrder ();

				//look at side
				Vector3 charaScale = character.transform.localScale;
				float sideSign = (m_pyramidModule.LookAtSide == CharacterSide.RIGHT)?1.0f:-1.0f;
				charaScale.x = Mathf.Abs (charaScale.x) * sideSign;
				character.transform.localScale = charaScale;

				// The top position is the last slot index, GetCharaCount()-1. The animator
				// receives 1 there and 0 everywhere else.
				bool isTopPosition = ( m_charaFormationModule.PositionInsideFormation == m_pyramidModule.GetCharaCount () - 1 );
				m_animator.SetFloat (topCharaFloatParam.Id, (!isTopPosition ? 0.0f : 1.0f));

				bool gameSucceed = m_pyramidModule.IsGameSucceed ();
				bool gameFailed = m_pyramidModule.IsGameFailed ();
				m_animator.SetBool (succeedBoolParam.Id, gameSucceed);
				m_animator.SetBool (failBoolParam.Id, gameFailed);

				CheckTintEffects ();
			}
		}
	}
}
