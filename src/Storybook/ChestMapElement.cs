/*
 * Registers a chest on the map. During warm-up it marks itself as a chest, takes its id from the
 * chest character's GameObject name and listens for that character's death, which counts as the
 * chest opening. WarmUpUpdate reports the chest to the chest map module, reports it as opened too
 * if the character is already dead, and then disables the component.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
    public class ChestMapElement : MapElement, IWarmUp
    {
	    public Character chestCharacter;
	    public bool IsChestOpen { get { return chestCharacter.IsDead; } }
	    private MapLocation m_chestMapLocation = new MapLocation();

        public void SetLocation(ObjectId sceneId, ObjectId roomId)
        {
            m_chestMapLocation.SceneId = sceneId;
            m_chestMapLocation.RoomId = roomId;
        }

        public void WarmUpAwake()
        {
            ElementType = MapElementType.CHEST;
            ElementIdByString = chestCharacter.gameObject.name;
            // Paired with RemoveListener in OnDestroy. The handler reports the exit using the
            // scene and room stored by SetLocation, so SetLocation should run before the chest can
            // be opened.
            chestCharacter.deathEvent.deathEvent.AddListener(ChestOpenedEvent);
        }

        public void WarmUpStart()
        {
        }

        public void WarmUpOnDestroy()
        {
        }

        public void WarmUpUpdate()
        {
            TSingleton<MapElementNotifier>.Instance.ChestMapModule.AddChest();
            if (chestCharacter.IsDead)
            {
                TSingleton<MapElementNotifier>.Instance.ChestMapModule.AddChestOpened();
            }
            // Once disabled, Unity stops this component's Update calls.
            enabled = false;
        }

        private void OnDestroy()
	    {
		    chestCharacter.deathEvent.deathEvent.RemoveListener(ChestOpenedEvent);
	    }

        private void ChestOpenedEvent(EventParameters parameters)
        {
            TSingleton<MapElementNotifier>.Instance.ChestMapModule.ChestOpenedEvent();
            TSingleton<MapElementNotifier>.Instance.NotifyExitElement(m_chestMapLocation.SceneId, m_chestMapLocation.RoomId, ElementId, MapElementType.CHEST);
        }
    }
}
