/*
 * Reports to the item state observer that the item with the chosen type and id changed state,
 * wrapping the id as an ObjectId with Animator usage, then finishes.
 */
using Storybook;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions{

	[ActionCategory("DTales/Utils")]
	public class NotifyItemStateChanged : FsmStateAction
	{
		#region fields

		[RequiredField]
		[Tooltip("The item type.")]
		[ObjectType(typeof(Storybook.EChangingStatusItemType))]
		public FsmEnum itemType;

		[RequiredField]
		[Tooltip("The item Id.")]
		public FsmString itemId;
		#endregion

		public override void Reset()
		{
			base.Reset();
			this.itemType = null;
			this.itemId = null;
		}

		public override void OnEnter()
		{
			ItemChangeStateObserver mgr = ItemChangeStateObserver.Instance;
			// Without an observer instance nothing is reported, but the action still finishes.
			if(mgr != null )
			{
				mgr.NotifyItemStateChanged((Storybook.EChangingStatusItemType)itemType.Value, new Storybook.ObjectId(itemId.Value, ObjectId.Usage.Animator));
			}
			Finish();
		}
	}
}
