/*
 * A PlayMaker action that deletes the room registered under CameraSystem's temporary-room ID, if
 * one exists, and finishes in the same frame. Unlike CameraSystem.RemoveTemporaryRoom, it does not
 * set that class's removal flag, so the next ApplyRoomCamera still uses a transition.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	using Rail = Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRails;
	using Rooms = Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRooms;
	using Room = Com.LuisPedroFonseca.ProCamera2D.Room;

	[ActionCategory("DTales/Camera")]
	public class RemoveTemporaryRoom : FsmStateAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			DoRemoveTemporaryRoom();

			Finish();
		}

		void DoRemoveTemporaryRoom()
		{
			ProCamera2D m_camera = ProCamera2D.Instance;

			var rooms = m_camera.GetComponent<Rooms>();

			// Make sure the TEMPORARY_ROOM_ID exist 
			if( rooms.GetRoom( Storybook.CameraSystem.CameraSystem.TEMPORARY_ROOM_ID ) != null )
			{
				// Remove the given id
				rooms.RemoveRoom( Storybook.CameraSystem.CameraSystem.TEMPORARY_ROOM_ID );
			}
		}
	}
}
