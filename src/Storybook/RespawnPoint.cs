/*
 * Registers a respawn point with either the quick-respawn system or the checkpoint system, and
 * tries to activate it when a 2D collider enters its trigger. The point's id is its GameObject
 * name, assigned in Start, so two points with the same name share an id. When a checkpoint (not a
 * quick-respawn point) activates and the system reports a position update, the checkpoint save
 * section is written asynchronously, unless this point is the formation start checkpoint.
 */
using UnityEngine;

namespace Storybook
{
    public class RespawnPoint : MonoBehaviour
    {
        [HideInInspector]
        public ObjectId Id;
        public bool BehaveAsQuickRespawn;
        GenericRespawnSystem mRespawnSystem;
        private ObjectId m_startPositionCheckpointId = new ObjectId(string.Empty, ObjectId.Usage.Animator);

        /// <summary>
        /// Picks the system by BehaveAsQuickRespawn, the same choice Start uses for registration.
        /// </summary>
        public bool IsActive()
        {
            var system = MainRespawnSystem.Instance;
            if (BehaveAsQuickRespawn)
            {
                return system.QuickRespawnSystem.ActiveId == Id;
            }
            else
            {
                return system.CheckpointSystem.ActiveId == Id;
            }
        }

        public void Start()
        {
            var system = MainRespawnSystem.Instance;
            if (BehaveAsQuickRespawn)
            {
                mRespawnSystem = system.QuickRespawnSystem;
            }
            else
            {
                mRespawnSystem = system.CheckpointSystem;
            }
            // The id is assigned before publishing, so the system receives the point with its
            // name-based id already set.
            Id = new ObjectId(gameObject.name, ObjectId.Usage.Animator);
            mRespawnSystem.PublishRespawnPoint(this);
        }

        public void TryActivate()
        {
            // Refreshed from FormationStartPointSystem on every activation attempt, before the
            // comparison below.
            m_startPositionCheckpointId.SetId(FormationStartPointSystem.Instance.GetCheckpointId());

            bool positionUpdated = mRespawnSystem.TryActivate(Id);
            if (BehaveAsQuickRespawn == false)
            {
                // Saving needs both a position update from the system and an id that differs from
                // the formation start checkpoint. Quick-respawn points never save.
                if (positionUpdated && m_startPositionCheckpointId != Id)
                {
                    SaveSystem saveSystem = SaveSystem.Instance;
                    var saveGameDataConfig = saveSystem.SaveGameDataConfig as StorybookSaveGameDataConfig;
                    SaveSystem.Instance.SaveSectionInCurrentSlot(saveGameDataConfig.GetCheckpointSectionId(), null, SaveSystem.OperationMode.ASYNC);
                    
                }
            }
        }

        void OnTriggerEnter2D(Collider2D collider)
        {
            // Any 2D trigger contact attempts activation; nothing filters what entered.
            TryActivate();
        }
    }
}
