/*
 * Map marker for one NPC. Reset hides its portrait and speech balloon, while SetNPCState shows
 * both and picks the balloon sprite from the NPC's state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

#region Storybook
namespace Storybook
{
	public class NPCMapInfo : MonoBehaviour
	{
		[SerializeField]
		ObjectId NPCObjectId = null;

		[Header("Baloon Sprites")] 
		[SerializeField]
		Sprite BaloonAccomplishedSprite = null;
		
		[SerializeField]
		Sprite BaloonQuestSprite = null;
		
		[SerializeField]
		Sprite BaloonWaitingSprite = null;

		[Header("UI References")]
		[SerializeField]
		Image NPCImage = null;

		[SerializeField]
		Image BaloonImage = null;

		Npc.State CurrentState = Npc.State.FINISHED;

		public ObjectId GetNPCId() {
			return NPCObjectId;
		}

		/// <summary>
		/// FINISHED is the resting state, matching the field's default.
		/// </summary>
		public void Reset() {
			CurrentState = Npc.State.FINISHED;
			NPCImage.gameObject.SetActive(false);
			BaloonImage.gameObject.SetActive(false);
		}

		public void SetNPCState(Npc.State npcState) {
			CurrentState = npcState;

			NPCImage.gameObject.SetActive(true);
			BaloonImage.gameObject.SetActive(true);

			switch (CurrentState) {
			case Npc.State.ACCOMPLISHED:
				BaloonImage.sprite = BaloonAccomplishedSprite;
				break;
			case Npc.State.QUEST:
				BaloonImage.sprite = BaloonQuestSprite;
				break;
			// Any state other than ACCOMPLISHED or QUEST, FINISHED included, gets the waiting
			// balloon.
			default:
				BaloonImage.sprite = BaloonWaitingSprite;
				break;
			}

		}

	}
}
#endregion
