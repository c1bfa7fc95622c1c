/*
 * Registers itself with the SceneReferenceSystem on Start, so the BossHUD's GameObject can be
 * found by m_id. BossHUDPlaymakerAction uses this lookup.
 */
using UnityEngine;

namespace Storybook
{
    public class BossHUDRefGetter : MonoBehaviour, ISceneReference
    {      
        [SerializeField]
        private BossHUD m_hud;

        [SerializeField]
        private ObjectId m_id;

        private void Start()
        {
            SceneReferenceSystem sceneRefSys = SceneReferenceSystem.Instance;
            sceneRefSys.RegisterObject(this);
        }

        public GameObject GetGameObject()
        {
            // Returns the HUD's GameObject, which need not be the one this component sits on.
            return m_hud.gameObject;
        }

        public ObjectId GetReferenceId()
        {
            return m_id;
        }
    }
}
