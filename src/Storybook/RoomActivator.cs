/*
 * Turns physics trigger contacts into room changes. A collider carrying a FormationReference
 * entering or leaving this object's trigger makes the room report itself to the RoomCoordinator
 * singleton, which keeps the list of occupied rooms and picks the current one. Awake fills an
 * unset room collider from this object's own Collider2D.
 */
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// The trigger area of one room. When the brigade (its formation reference) enters or leaves
    /// it, it tells RoomCoordinator, which works out the room the brigade is in.
    /// </summary>
    public class RoomActivator : MonoBehaviour
    {
        [Tooltip("Id of the room, as the map knows it")]
        [SerializeField]
        private ObjectId m_roomId = new ObjectId("Room Id", ObjectId.Usage.Animator);

        [Tooltip("Trigger covering the room; the one on this object when not set")]
        [SerializeField]
        private Collider2D m_roomCollider = null;

        public ObjectId GetCorrespongingRoomID()
        {
            return m_roomId;
        }

        public Collider2D GetRoomCollider()
        {
            return m_roomCollider;
        }

        private void Awake()
        {
            if (m_roomCollider == null)
            {
                // The field stays null if this object has no Collider2D either.
                m_roomCollider = GetComponent<Collider2D>();
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Colliders without a FormationReference are ignored, so other bodies crossing the
            // trigger never change the room.
            if (other.GetComponent<FormationReference>() == null)
            {
                return;
            }

            RoomCoordinator roomCoordinator = RoomCoordinator.Instance;
            // With no coordinator, or after it was destroyed and cleared its Instance, the contact
            // is dropped, not queued.
            if (roomCoordinator != null)
            {
                roomCoordinator.EnterRoom(this);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.GetComponent<FormationReference>() == null)
            {
                return;
            }

            RoomCoordinator roomCoordinator = RoomCoordinator.Instance;
            if (roomCoordinator != null)
            {
                // The coordinator changes the current room only if this room was current and
                // another occupied room remains.
                roomCoordinator.ExitRoom(this);
            }
        }
    }
}
