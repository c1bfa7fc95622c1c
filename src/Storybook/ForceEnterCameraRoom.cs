/*
 * A PlayMaker action that makes the ProCamera2D Rooms extension enter a room, either one named by
 * ID or the room the camera is already in, with or without its configured transition. It finishes
 * in the same frame and logs an error if the camera or the extension is missing.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using UnityEngine;
using HutongGames.PlayMaker;
namespace Storybook
{
	using Rail = Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRails;
	using Rooms = Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRooms;
	using Room = Com.LuisPedroFonseca.ProCamera2D.Room;

	[ActionCategory("DTales/Camera")]
	public class ForceEnterCameraRoom : FsmStateAction
	{
		[HutongGames.PlayMaker.Tooltip("If true use the current room zoom (if the room use it)")]
		public FsmBool useCurrentRoom;

		[HutongGames.PlayMaker.Tooltip("If useCurrentRoom is not specified use the room id")]
		public FsmString roomId;

		[HutongGames.PlayMaker.Tooltip("If false, the camera instantly transitions to the room. If true, the camera uses the transition configured in the Rooms extension editor.")]
		public FsmBool useTransition = true;

		/// <summary>
		/// Set in OnEnter after the null checks; SetRoom depends on it.
		/// </summary>
		Rooms m_rooms;

		public override void Reset()
		{
			useCurrentRoom = false;
			roomId = null;
		}
		public override void OnEnter()
		{
			ProCamera2D m_camera = ProCamera2D.Instance;

			if(m_camera == null)
			{
				Debug.LogError("No ProCamera2D found! Please add the core component to your Main Camera.");
				Finish();
				return;
			}

			m_rooms = m_camera.GetComponent<Rooms>();

			if (m_rooms == null)
			{
				Debug.LogError("No Rooms extension found in ProCamera2D!");
				Finish();
				return;
			}

			SetRoom();
			Finish();
		}

		void SetRoom()
		{
			// No transition instant setup
			if(!useCurrentRoom.Value)
			{
				// Reset Option
				m_rooms.EnterRoom(roomId.Value, useTransition.Value, false);
			}
			else
			{
				// Captured before ExitRoom so the same room is entered again afterwards,
				// re-applying its settings as CameraSystem.ApplyRoomCamera does.
				int currentIndex = m_rooms.CurrentRoomIndex;

				// Reset until index is established
				m_rooms.ExitRoom();

				// Use current index as the enter value.
				m_rooms.EnterRoom(currentIndex, useTransition.Value, false);
			}
		}
	}
}
