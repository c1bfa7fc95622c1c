/*
 * A PlayMaker action that, on entering its state, writes the ID of the camera's current room into
 * an FSM string. It then adds a room with the given bounds under CameraSystem's shared
 * temporary-room ID, copying the current room's easing, fit and zoom settings, forces the camera
 * into it and finishes in the same frame. RemoveTemporaryRoom and CameraSystem.RemoveTemporaryRoom
 * delete the room by that same ID.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	using Rail = Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRails;
	using Rooms = Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRooms;
	using Room = Com.LuisPedroFonseca.ProCamera2D.Room;

	[ActionCategory("DTales/Camera")]
	public class CreateAndEnterTemporaryRoom : FsmStateAction
	{
		[RequiredField]
		public FsmFloat roomX;
		[RequiredField]
		public FsmFloat roomY;
		[RequiredField]
		public FsmFloat roomWidth;
		[RequiredField]
		public FsmFloat roomHeight;
		[RequiredField]
		public FsmFloat transitionDuration;
		[RequiredField]
		public FsmString previousRoomId;

		public override void Reset()
		{
			base.Reset();
			roomX = 0;
			roomY = 0;
			roomWidth = 0;
			roomHeight = 0;
			transitionDuration = 1;
			previousRoomId = null;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			DoCreateTemporaryRoom();

			Finish();
		}

		void DoCreateTemporaryRoom()
		{
			ProCamera2D m_camera = ProCamera2D.Instance;

			var rooms = m_camera.GetComponent<Rooms>();

			// Get the current room
			Room currentRoom = rooms.CurrentRoom;
			// This is read before EnterRoom below, so it names the room the camera was in when the
			// action started.
			previousRoomId.Value = currentRoom.ID;

			// Add a new room
			rooms.AddRoom(roomX.Value, roomY.Value, roomWidth.Value, roomHeight.Value, transitionDuration.Value, 
				currentRoom.TransitionEaseType, currentRoom.ScaleCameraToFit, currentRoom.Zoom, currentRoom.ZoomScale, 
				Storybook.CameraSystem.CameraSystem.TEMPORARY_ROOM_ID);

			// Force enter the new room
			rooms.EnterRoom(Storybook.CameraSystem.CameraSystem.TEMPORARY_ROOM_ID, true, false);

		}
	}
}
