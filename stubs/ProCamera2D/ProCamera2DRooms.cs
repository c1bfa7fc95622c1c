// Stand-in for ProCamera2D's Rooms extension (ProCamera2D is absent): keeps the rooms, enters and exits them, holds the camera in the current one.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>A camera room. Dimensions: x and y are the room's centre, width and height its size.</summary>
    [Serializable]
    public class Room
    {
        public string ID = "";
        public Rect Dimensions;
        public float TransitionDuration = 1.0f;
        public EaseType TransitionEaseType = EaseType.EaseInOut;
        public bool ScaleCameraToFit;
        public bool Zoom;
        public float ZoomScale = 1.5f;
    }

    /// <summary>
    /// While a room is current, the camera's centre is kept inside it. Entering a room with a
    /// transition moves the camera there from where it was over the room's TransitionDuration with
    /// its ease; without one the camera is put inside at once. Zoom settings are kept, not applied.
    /// </summary>
    public class ProCamera2DRooms : MonoBehaviour
    {
        public List<Room> Rooms = new List<Room>();

        [SerializeField]
        private int m_currentRoomIndex = -1;

        private bool m_transitioning;
        private float m_transitionElapsed;
        private float m_transitionDuration;
        private EaseType m_transitionEase;
        private Vector2 m_transitionFrom;
        private bool m_raiseFinished;
        private int m_previousRoomIndex = -1;

        /// <summary>Raised when a room is entered (with events on): the new room's index, then the previous one's (-1 for none).</summary>
        public event Action<int, int> OnStartedTransition;

        /// <summary>Raised when the camera has arrived in the room it entered.</summary>
        public event Action<int, int> OnFinishedTransition;

        /// <summary>The index in Rooms of the room the camera is in, or -1.</summary>
        public int CurrentRoomIndex
        {
            get { return m_currentRoomIndex; }
        }

        public Room CurrentRoom
        {
            get { return m_currentRoomIndex >= 0 && m_currentRoomIndex < Rooms.Count ? Rooms[m_currentRoomIndex] : null; }
        }

        public Room GetRoom(string roomID)
        {
            return Rooms.Find(r => r.ID == roomID);
        }

        public Room AddRoom(float roomX, float roomY, float roomWidth, float roomHeight, float transitionDuration = 1.0f, EaseType transitionEaseType = EaseType.EaseInOut, bool scaleToFit = false, bool zoom = false, float zoomScale = 1.5f, string id = "")
        {
            Room room = new Room();
            room.ID = id;
            room.Dimensions = new Rect(roomX, roomY, roomWidth, roomHeight);
            room.TransitionDuration = transitionDuration;
            room.TransitionEaseType = transitionEaseType;
            room.ScaleCameraToFit = scaleToFit;
            room.Zoom = zoom;
            room.ZoomScale = zoomScale;
            Rooms.Add(room);
            return room;
        }

        /// <summary>Removes the first room with this id; the current index keeps pointing at the same room (-1 if it was this one).</summary>
        public void RemoveRoom(string roomID)
        {
            int index = Rooms.FindIndex(r => r.ID == roomID);
            if (index < 0)
            {
                Debug.LogWarning("ProCamera2DRooms: no room with id " + roomID + ".");
                return;
            }
            Rooms.RemoveAt(index);
            if (index == m_currentRoomIndex)
            {
                m_currentRoomIndex = -1;
                m_transitioning = false;
            }
            else if (index < m_currentRoomIndex)
            {
                m_currentRoomIndex--;
            }
        }

        /// <summary>Enters the room at this index; nothing happens if the camera is in it already or the index is out of range.</summary>
        public void EnterRoom(int roomIndex, bool useTransition = true, bool raiseEvents = true)
        {
            if (roomIndex < 0 || roomIndex >= Rooms.Count)
            {
                Debug.LogWarning("ProCamera2DRooms: no room at index " + roomIndex + ".");
                return;
            }
            if (roomIndex == m_currentRoomIndex)
            {
                return;
            }
            Room room = Rooms[roomIndex];
            m_previousRoomIndex = m_currentRoomIndex;
            m_currentRoomIndex = roomIndex;
            m_transitionFrom = transform.position;
            m_transitionElapsed = 0.0f;
            m_transitionDuration = useTransition ? room.TransitionDuration : 0.0f;
            m_transitionEase = room.TransitionEaseType;
            m_transitioning = true;
            m_raiseFinished = raiseEvents;
            if (raiseEvents && OnStartedTransition != null)
            {
                OnStartedTransition(roomIndex, m_previousRoomIndex);
            }
            if (m_transitionDuration <= 0.0f)
            {
                Vector3 position = transform.position;
                Vector2 inside = Clamp(position, room);
                transform.position = new Vector3(inside.x, inside.y, position.z);
                FinishTransition();
            }
        }

        public void EnterRoom(string roomID, bool useTransition = true, bool raiseEvents = true)
        {
            int index = Rooms.FindIndex(r => r.ID == roomID);
            if (index < 0)
            {
                Debug.LogWarning("ProCamera2DRooms: no room with id " + roomID + ".");
                return;
            }
            EnterRoom(index, useTransition, raiseEvents);
        }

        /// <summary>Leaves the current room: the camera follows its targets freely.</summary>
        public void ExitRoom()
        {
            m_previousRoomIndex = m_currentRoomIndex;
            m_currentRoomIndex = -1;
            m_transitioning = false;
        }

        /// <summary>Where the camera goes this frame, given where its targets would take it.</summary>
        internal Vector2 Constrain(Vector2 next, float deltaTime)
        {
            Room room = CurrentRoom;
            if (room == null)
            {
                return next;
            }
            Vector2 inside = Clamp(next, room);
            if (!m_transitioning)
            {
                return inside;
            }
            m_transitionElapsed += deltaTime;
            float k = m_transitionDuration > 0.0f ? Easing.Apply(m_transitionEase, m_transitionElapsed / m_transitionDuration) : 1.0f;
            Vector2 result = Vector2.Lerp(m_transitionFrom, inside, k);
            if (m_transitionElapsed >= m_transitionDuration)
            {
                FinishTransition();
            }
            return result;
        }

        /// <summary>The point, kept inside the current room (as it is when there is none).</summary>
        internal Vector2 ClampToCurrentRoom(Vector2 point)
        {
            Room room = CurrentRoom;
            return room != null ? Clamp(point, room) : point;
        }

        private void FinishTransition()
        {
            m_transitioning = false;
            if (m_raiseFinished && OnFinishedTransition != null)
            {
                OnFinishedTransition(m_currentRoomIndex, m_previousRoomIndex);
            }
        }

        private static Vector2 Clamp(Vector2 point, Room room)
        {
            Rect d = room.Dimensions;
            float halfW = Mathf.Abs(d.width) * 0.5f;
            float halfH = Mathf.Abs(d.height) * 0.5f;
            return new Vector2(Mathf.Clamp(point.x, d.x - halfW, d.x + halfW), Mathf.Clamp(point.y, d.y - halfH, d.y + halfH));
        }
    }
}
