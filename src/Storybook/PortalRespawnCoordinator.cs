/*
 * Moves the brigade to a portal destination once PortalController calls it, and
 * InitRespawnCoordinator must be called first. If the destination scene is the brigade's current
 * scene, a door respawn is signalled, the respawn fader fades in, and the brigade and camera jump
 * to the position at the end of the fade-in. The respawn end is signalled once the fade-out
 * completes. Otherwise, the level fader fades in and then starts an asynchronous load of the
 * destination scene.
 */
using UnityEngine;
using Storybook.CameraSystem;

namespace Storybook
{
    [System.Serializable]
    public class PortalRespawnCoordinator
    {
        private Brigade m_brigade = null;
        private Vector3 m_destinationPos;
        private string m_destinationScene;

        private MainRespawnSystem m_RespawnSystem;

        public void InitRespawnCoordinator(Brigade brigade)
        {
            m_brigade = brigade;
            m_RespawnSystem = MainRespawnSystem.Instance;
        }
        
        public void GoToDestination(Vector3 posDestination, string sceneName)
        {
            m_destinationPos = posDestination;
            m_destinationScene = sceneName;

            // just move destination if scene is the brigade one
            if (m_destinationScene.CompareTo(m_brigade.gameObject.scene.name) == 0)
            {
                m_RespawnSystem.SignalStartRespawn(RespawnType.DOOR);

                Fader respawnFader = EffectSystem.Instance.GetRespawnFader();
                respawnFader.DoFadeIn(OnRespawnFadeInCompleted, null, OnRespawnFadeOutCompleted, 0.5f);
            }
            else
            {
                Fader levelFader = EffectSystem.Instance.GetLevelFader();
                levelFader.DoFadeIn(OnLevelFadeInCompleted, null, null, 0.0f);
            }
        }

        private void OnRespawnFadeInCompleted()
        {
            // now we can move the brigade to the center of the door
            m_brigade.MoveBrigadeTo(m_destinationPos);
            // The camera moves in the same callback as the brigade, so both change while the
            // screen is covered.
            CameraSystem.CameraSystem.Instance.MoveInstantlyTo(m_destinationPos);
        }

        private void OnRespawnFadeOutCompleted()
        {
            m_RespawnSystem.SignalEndRespawn(RespawnType.DOOR);
        }

        private void OnLevelFadeInCompleted()
        {
            LevelSystem levelSystem = LevelSystem.Instance;
            levelSystem.SceneToLoad = m_destinationScene;
            levelSystem.DoLoadAsync();
        }
    }
}
