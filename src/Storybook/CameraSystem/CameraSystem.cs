/*
 * A singleton that controls what the ProCamera2D camera follows. It switches between ordinary
 * camera targets and rails following. It can swap every target for one exclusive target and later
 * restore the saved list. It also re-applies the current room or deletes the shared temporary
 * room. Targets set through the SetTargetAndRemoveAll methods are tracked by instance ID so
 * RemoveTarget can drop them, and the exclusive-mode fields and the rails flag are checked by the
 * public methods before they change the camera. Deleting the temporary room sets a flag that the
 * next ApplyRoomCamera reads and clears.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections.Generic;
using UnityEngine;
using Pixelplacement;

namespace Storybook.CameraSystem
{
	using Rooms = Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRooms;
	using Room = Com.LuisPedroFonseca.ProCamera2D.Room;
	using Rails = Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRails;
	using Target = Com.LuisPedroFonseca.ProCamera2D.CameraTarget;
	using Cinematics = Com.LuisPedroFonseca.ProCamera2D.ProCamera2DCinematics;
	using CinematicTarget = Com.LuisPedroFonseca.ProCamera2D.CinematicTarget;

	public class CameraSystem : MonoBehaviour
	{
		/// <summary>
		/// Stored in m_ExclusiveTarget when no exclusive target is set, and returned by
		/// SetExclusiveTarget when it refuses a second one.
		/// </summary>
		[HideInInspector]
		public static readonly int INVALID_TARGET = 	-1;

		public ProCamera2D Camera;
		public GameObject MainCamera;

		/// <summary>
		/// Maps Transform instance IDs to Transforms and is filled by the SetTargetAndRemoveAll
		/// methods. RemoveTarget can only remove targets listed here.
		/// </summary>
		private Dictionary<int, Transform> m_Targets 		= new Dictionary<int, Transform>();

		/// <summary>
		/// Holds the exclusive target's instance ID, or INVALID_TARGET. While it is valid,
		/// RemoveTarget and any further SetExclusiveTarget call are refused.
		/// </summary>
		private int 						m_ExclusiveTarget 			= INVALID_TARGET;
		private Transform					m_ExclusiveTargetTransform	= null;
		private Target						m_RailTarget 				= null;
		/// <summary>
		/// Holds the camera targets as they were before SetExclusiveTarget; UnsetExlusiveTarget
		/// re-adds them.
		/// </summary>
		private List<Target>				m_ExclusiveTargetCache		= new List<Target>();

		private static CameraSystem m_instance;
		
		private bool 						mRailsEnabled 				= false;
		/// <summary>
		/// Set when RemoveTemporaryRoom deletes the temporary room. The next ApplyRoomCamera enters
		/// without a transition and clears it.
		/// </summary>
		private bool						mTemporaryRoomRemoved		= false;
		public bool IsRailsEnabled { get { return mRailsEnabled; } }

		public static string TEMPORARY_ROOM_ID = "TemporaryRoom";

		/// <summary>
		/// Hands the camera from ordinary targets to rails. Every camera target is faded out over
		/// InfluenceTime, the rails' own target list is replaced by the given Transform, and rails
		/// targets are then enabled. If rails are already on, it only logs.
		/// </summary>
		public void EnableRails(float InfluenceTime, Transform Target)
		{
			// Check if already Set Target Transform
			if(m_RailTarget != null)
			{
				Debug.LogError("Rail Target already Set!!!");
				return;
			}

			// Referense rails component
			Rails rcam = Camera.GetComponent<Rails>();
			if(rcam == null)
			{
				Debug.LogError("Cannot find Procamera2d Rails Component");
				return;
			}

			if(mRailsEnabled == false)
			{
				// Walks backward so the indexes stay valid if removing a target shrinks
				// CameraTargets.
				for(int t = Camera.CameraTargets.Count -1; 0 <= t; t--)
				{
					var target = Camera.CameraTargets[t];
					Camera.RemoveCameraTarget(target.TargetTransform, InfluenceTime);
				}

				rcam.DisableTargets();
				rcam.CameraTargets.Clear();

				rcam.AddRailsTarget(Target, 1.0f, 1.0f, Vector2.zero);
				rcam.EnableTargets(InfluenceTime);

				// Update bool
				mRailsEnabled = true;
			}
			else
			{
				Debug.Log("Requested Rails Activation even if rail is already active.");
			}
		}

		/// <summary>
		/// Reverses EnableRails: the given Transform becomes an ordinary target at full influence,
		/// and the rails targets fade out, both over InfluenceTime. If rails are already off, it
		/// only logs.
		/// </summary>
		public void DisableRails(float InfluenceTime, Transform target)
		{
			// Referense rails component
			Rails rcam = Camera.GetComponent<Rails>();
			if(rcam == null)
			{
				Debug.LogError("Cannot find Procamera2d Rails Component");
				return;
			}

			if(mRailsEnabled == true)
			{
				Camera.AddCameraTarget(target, 1.0f, 1.0f, InfluenceTime);
				rcam.DisableTargets(InfluenceTime);

				// Update bool.
				mRailsEnabled = false;
			}
			else
			{
				Debug.Log("Requested Rails Deactivation even if rail is not active.");
			}
		}

		/// <summary>
		/// Exits the current room and enters it again by index so its settings take effect again.
		/// The transition is skipped right after RemoveTemporaryRoom, and that flag is then
		/// cleared.
		/// </summary>
		public void ApplyRoomCamera()
		{
			Rooms CameraRooms = Camera.GetComponent<Rooms>();
			
			if(CameraRooms == null)
			{
				Debug.LogError("Cannot find CameraRooms Module in ProCamera2D");
				return;
			}

			// Apply Settings
			var current = CameraRooms.CurrentRoomIndex;

			CameraRooms.ExitRoom();
			CameraRooms.EnterRoom(current, !mTemporaryRoomRemoved, true);
			mTemporaryRoomRemoved = false;
		}

		//--------------------------------------------------------------------
		// PUBLIC
		//--------------------------------------------------------------------
		public int SetTargetAndRemoveAll(Transform target)
		{
			// Clear Exclusive Target
			m_ExclusiveTarget = INVALID_TARGET;
			// Makes the given Transform the only camera target at once. Exclusive mode is dropped,
			// the table is emptied, rails are turned off, every remaining target is removed and
			// the new one is added at full influence. The returned instance ID is the key
			// RemoveTarget expects.
			m_ExclusiveTargetTransform = null;
			m_ExclusiveTargetCache.Clear();

			// Clear Table
			m_Targets.Clear();

			// Disable Rails
			var railsComponent = Camera.GetComponent<Rails>();
			railsComponent.DisableTargets(); // Together with rails targets, all regular targets are transfered and removed.
			mRailsEnabled = false;

			// Clear all targets, do not clear Rails Target because it removes all targets same time and flickering occurs
			for(int t = Camera.CameraTargets.Count -1; 0 <= t; t--)
			{
				var cameraTarget = Camera.CameraTargets[t];
				Camera.RemoveCameraTarget(cameraTarget.TargetTransform);
			}

			Camera.AddCameraTarget(target, 1.0f, 1.0f);

			// Prepeare return Value & cach for later.
			var hash = target.GetInstanceID();

			// Dictionary.Add throws on a duplicate key, but the table was cleared above, so this
			// is its only entry.
			m_Targets.Add(hash, target);
			return hash;
		}

		//--------------------------------------------------------------------
		// PUBLIC
		//--------------------------------------------------------------------
		public int SetTargetAndRemoveAllAsync(Transform target, float InfluenceTime)
		{
			// Clear Exclusive Target
			m_ExclusiveTarget = INVALID_TARGET;
			// Works like SetTargetAndRemoveAll, except that rails and old targets fade out, and
			// the new target fades in, over InfluenceTime.
			m_ExclusiveTargetTransform = null;
			m_ExclusiveTargetCache.Clear();

			// Clear Table
			m_Targets.Clear();

			// Referense rails component
			Rails rcam = Camera.GetComponent<Rails>();
			rcam.DisableTargets(InfluenceTime);
			mRailsEnabled = false;

			// Clear all targets, do not clear Rails Target because it removes all targets same time and flickering occurs
			for(int t = Camera.CameraTargets.Count -1; 0 <= t; t--)
			{
				var cameraTarget = Camera.CameraTargets[t];
				Camera.RemoveCameraTarget(cameraTarget.TargetTransform, InfluenceTime);
			}


			// Prepeare return Value & cach for later.
			var hash = target.GetInstanceID();

			m_Targets.Add(hash, target);
			Camera.AddCameraTarget(target, 1.0f, 1.0f, InfluenceTime);
			return hash;
		}

		//--------------------------------------------------------------------
		// PUBLIC
		//--------------------------------------------------------------------
		public void MoveInstantlyTo(GameObject gameObject)
		{
			// Unity's overloaded bool test is false for destroyed objects as well as null.
			if(!gameObject)
			{
				Debug.LogError("No GameObject passed in!");
				return;
			}

			Camera.MoveCameraInstantlyToPosition(gameObject.transform.position);
		}

		//--------------------------------------------------------------------
		// PUBLIC
		//--------------------------------------------------------------------
		public void MoveInstantlyTo(Vector2 position)
		{
			Camera.MoveCameraInstantlyToPosition(position);
		}

		//--------------------------------------------------------------------
		// PUBLIC
		//--------------------------------------------------------------------
		public bool RemoveTarget(int key)
		{
			// Refused in exclusive mode, because the camera then holds only the exclusive target.
			if(m_ExclusiveTarget != INVALID_TARGET)
			{
				Debug.LogError("Camera is set to exclusive Target set!");
				return false;
			}

			// An unknown key leaves result null, and the method then returns false.
			Transform result = null;
			m_Targets.TryGetValue(key, out result);

			if(result == null)
			{
				Debug.LogError("Camera taget not removed properly");
				return false;
			}

			// Removes by the Transform's instance ID, which equals the key for every entry this
			// class adds.
			var success = m_Targets.Remove(result.GetInstanceID());

			Camera.RemoveCameraTarget(result);

			if(!success)
			{
				Debug.LogError("Camera taget not removed properly");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Saves the current camera targets, replaces them with the given Transform at full
		/// influence, and returns its instance ID, which UnsetExlusiveTarget requires.
		/// </summary>
		public int SetExclusiveTarget(Transform target)
		{
			if(m_ExclusiveTarget != INVALID_TARGET)
			{
				Debug.LogError("CameraSystem Already in Exclusive mode!");
				return INVALID_TARGET;
			}

			var hash = target.GetInstanceID();

			m_ExclusiveTarget = hash;
			m_ExclusiveTargetTransform = target;

			for(int t = 0; t < Camera.CameraTargets.Count; t++)
			{
				m_ExclusiveTargetCache.Add(Camera.CameraTargets[t]);
			}

			Camera.RemoveAllCameraTargets(); // Removes all targets, including Rail Targets
			Camera.AddCameraTarget(target, 1.0f, 1.0f);

			return hash;
		}

		/// <summary>
		/// Accepts only the ID that SetExclusiveTarget returned. It removes the exclusive target,
		/// re-adds each saved target with its stored influence and offset and a zero transition
		/// time, then clears the exclusive state.
		/// </summary>
		public bool UnsetExlusiveTarget(int targetHash)
		{
			if(m_ExclusiveTarget != targetHash)
			{
				Debug.LogError("Exclusive target is not valid!");
				return false;
			}

			Camera.RemoveCameraTarget(m_ExclusiveTargetTransform);

			for(int t = 0; t < m_ExclusiveTargetCache.Count; t++)
			{
				Target cachedTarget = m_ExclusiveTargetCache[t];
				Camera.AddCameraTarget(cachedTarget.TargetTransform, cachedTarget.TargetInfluenceH, cachedTarget.TargetInfluenceV, 0f, cachedTarget.TargetOffset);
			}

			m_ExclusiveTarget = INVALID_TARGET;
			m_ExclusiveTargetTransform = null;
			m_ExclusiveTargetCache.Clear();

			return true;
		}

		//--------------------------------------------------------------------
		// PUBLIC
		//--------------------------------------------------------------------
		public void ClearCinematicTargets()
		{
			// Acts only while a cinematic is playing: it empties the targets, turns off the
			// letterbox and calls StopImmediately.
			var m_cinematics = Camera.GetComponent<Cinematics>();

			if (m_cinematics.IsPlaying) 
			{
				m_cinematics.CinematicTargets.Clear();
				m_cinematics.UseLetterbox = false;
				m_cinematics.StopImmediately();
			}
		}

		/// <summary>
		/// Deletes the temporary room if it exists and sets the flag, so the next ApplyRoomCamera
		/// enters the current room without a transition.
		/// </summary>
		public void RemoveTemporaryRoom()
		{
			var m_rooms = Camera.GetComponent<Rooms>();

			if(m_rooms.GetRoom(TEMPORARY_ROOM_ID) != null)
			{
				// Room Found, remove it.
				m_rooms.RemoveRoom(TEMPORARY_ROOM_ID);
				mTemporaryRoomRemoved = true;
			}
		}

		/// <summary>
		/// Null until the first Awake, and null again after that instance is destroyed.
		/// </summary>
		public static CameraSystem Instance { get { return m_instance; } }

		//--------------------------------------------------------------------
		// PRIVATE
		//--------------------------------------------------------------------
		void Awake() 
		{
			// Destroy if already exist and throw exception
			if (m_instance == null)
			{
				m_instance = this;
			}
			else if (m_instance != this)
			{
			 	// A second instance destroys only this component, not its GameObject, then throws.
			 	Destroy(this);
				throw new System.Exception("An instance of this singleton already exists.");
			}
		}

		//--------------------------------------------------------------------
		// PRIVATE
		//--------------------------------------------------------------------
		void OnDestroy() 
		{
			// Check to avoid the values to die in a next scene
			if (m_instance == this) 
			{
				// Only the registered instance clears the static, so destroying a duplicate leaves
				// the singleton in place.
				m_instance = null;
			}
		}
	}
}
