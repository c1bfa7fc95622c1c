/*
 * A PlayMaker state action that, when its state is entered, truncates two float FSM variables to
 * ints, casts them to BitMask and sends one of two optional events depending on
 * BitMaskUtil.HasCommonFlags, then finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;


namespace Storybook
{
	[ActionCategory("PrileRel/Utilities")]
	public class BitmaskCompareActionScript : FsmStateAction
	{
		[RequiredField]
		[Tooltip("First BitMask")]
		public FsmFloat FirstBitmaskFSM;
		[RequiredField]
		[Tooltip("Second BitMask")]
		public FsmFloat SecondBitmaskFSM;

		[Tooltip("Event on some flags matching")]
		public FsmEvent OnCommonFlags;

		[Tooltip("Event on no flags matching")]
		public FsmEvent OnNoCommonFlags;

		public override void OnEnter()
		{
			base.OnEnter();
			// The cast drops any fraction, so a stored 5.9 is read as mask 5.
			int firstMaskInt = (int)FirstBitmaskFSM.Value;
			BitMask firstBitmask = (BitMask)firstMaskInt;
			int secondMaskInt = (int)SecondBitmaskFSM.Value;
			BitMask secondBitmask = (BitMask)secondMaskInt;
			if (BitMaskUtil.HasCommonFlags(firstBitmask, secondBitmask))
			{
				if (OnCommonFlags != null)
				{
					Fsm.Event(OnCommonFlags);
				}
			}
			else
			{
				if (OnNoCommonFlags != null)
				{
					Fsm.Event(OnNoCommonFlags);
				}
			}

			Finish();
		}

	}
}
