/*
 * Teleports a brigade to a target point when it stands in the door's area and presses the
 * interaction input, hiding the move behind a fader. A child EnteringAreaBehaviour reports enter
 * and exit, which sets m_brigade and switches this component's enabled flag, so Update only polls
 * while a brigade is inside. Update freezes the brigade, signals a door respawn and starts the
 * fade. OnFadeInCompleted fires OnDoorEnter and moves brigade and camera; OnFadeOutCompleted fires
 * OnDoorExit, ends the respawn and unfreezes. Respawn start and end notifications from
 * MainRespawnSystem toggle mCanRespawn, and WarmUpAwake must run before WarmUpStart, which uses
 * the area reference.
 */
using UnityEngine;

using Storybook;
using Storybook.CameraSystem;

namespace Storybook
{
    /// <summary>
    /// ExecuteInEditMode lets Update and OnDestroy run in the editor too, which is why both check
    /// Application.isPlaying.
    /// </summary>
    [ExecuteInEditMode]
    public class RoomDoor : MonoBehaviour, ISceneReference, IWarmUp
    {
        /// <summary>
        /// Passed as the last argument of every DoFadeIn this door starts.
        /// </summary>
        private static readonly float m_FadeInBlackTime = 0.5f;

        [Tooltip("Room Door ID")]
        public ObjectId doorID = new ObjectId("Door ID", ObjectId.Usage.Animator);
        [Tooltip("Point where the character will respawn")]
        public ObjectId teleportTargetID = new ObjectId("Teleport Target ID", ObjectId.Usage.Animator);

        [Tooltip("Correct the respawn point with the terrain position")]
        public bool respawnOnTerrain = false;
        /// <summary>
        /// Layers the downward ray in ComputeRespawnPosition can hit; only read when
        /// respawnOnTerrain is set.
        /// </summary>
        public LayerMask terrainMask;

        public EventWithParameters OnDoorEnter;
        public EventWithParameters OnDoorExit;

        /// <summary>
        /// Filled by ComputeRespawnPosition just before the brigade and camera are moved to it.
        /// </summary>
        private Vector3 m_respawnPosition = new Vector3();

        /// <summary>
        /// Built once in WarmUpStart and passed to both OnDoorEnter and OnDoorExit: one object id
        /// parameter named by m_EventDoorId whose value is doorID.
        /// </summary>
        private EventParameters m_Parameters = new EventParameters();
        private EventObjectIdParameter m_ObjectIdParam = new EventObjectIdParameter();
        private ObjectId m_EventDoorId = new ObjectId("DoorID", ObjectId.Usage.Animator);

        private Brigade m_brigade = null;
        /// <summary>
        /// Copy of m_brigade taken when a teleport starts, so the fade callbacks still reach the
        /// brigade even if leaving the area clears m_brigade in the meantime; cleared again in
        /// OnFadeOutCompleted.
        /// </summary>
        private Brigade m_brigadeToRestore = null;

        private EnteringAreaBehaviour mEnteringAreaBh;

        /// <summary>
        /// Looked up again on every teleport, so a target registered after warm-up is still found.
        /// </summary>
        private GameObject m_targetTeleportGameObject;

        /// <summary>
        /// These delegates are created once in WarmUpStart, so each teleport hands the fader the
        /// same instances instead of allocating new ones.
        /// </summary>
        private UnityEngine.Events.UnityAction m_OnFadeInCompleted;
        private UnityEngine.Events.UnityAction m_OnStartFadeOut;
        private UnityEngine.Events.UnityAction m_OnFadeOutCompleted;
        private Fader m_Fader;

        private MainRespawnSystem m_RespawnSystem;

        private SceneReferenceSystem m_srSystem;

        private ListenerMethod<RespawnType> m_onRespawnStartMethod;
        private ListenerMethod<RespawnType> m_onRespawnEndMethod;
        /// <summary>
        /// Cleared by OnRespawnStart and set again by OnRespawnEnd, so no door teleport starts
        /// while a respawn reported by MainRespawnSystem is in progress.
        /// </summary>
        private bool mCanRespawn = true;

        public void WarmUpAwake()
        {
            // Includes inactive children; WarmUpStart and OnDestroy use this reference.
            mEnteringAreaBh = GetComponentInChildren<EnteringAreaBehaviour>(true);
        }

        public void WarmUpStart()
        {
            if (Application.isPlaying)
            {
                mEnteringAreaBh.RegisterOnEnterChange(OnEnterChanged);

                m_RespawnSystem = MainRespawnSystem.Instance;

                m_onRespawnStartMethod = new ListenerMethod<RespawnType>(OnRespawnStart);
                m_onRespawnEndMethod = new ListenerMethod<RespawnType>(OnRespawnEnd);

                m_RespawnSystem.SubscribeToStartRespawn(m_onRespawnStartMethod);
                m_RespawnSystem.SubscribeToEndRespawn(m_onRespawnEndMethod);

                m_Fader = EffectSystem.Instance.GetRespawnFader();

                m_OnFadeInCompleted = new UnityEngine.Events.UnityAction(OnFadeInCompleted);
                m_OnStartFadeOut = new UnityEngine.Events.UnityAction(OnStartFadeOut);
                m_OnFadeOutCompleted = new UnityEngine.Events.UnityAction(OnFadeOutCompleted);

                // Starts disabled so Update does nothing until OnEnterChanged sees a brigade
                // enter.
                enabled = false;

                m_srSystem = SceneReferenceSystem.Instance;
                // Registers under GetReferenceId, that is doorID, so this door can be found
                // through the scene reference system by its id.
                m_srSystem.RegisterObject(this);

                m_ObjectIdParam.parameterId.SetId(m_EventDoorId);
                m_Parameters.objectIdParameterList.Add(m_ObjectIdParam);
                // Index 0 is the parameter added just above, so its value now holds this door's
                // doorID.
                m_Parameters.objectIdParameterList[0].value.SetId(doorID);
            }
        }

        public void WarmUpUpdate()
        {
        }

        public void WarmUpOnDestroy()
        {
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public ObjectId GetReferenceId()
        {
            return doorID;
        }

        void OnFadeInCompleted()
        {
            if (OnDoorEnter != null)
            {
                OnDoorEnter.Invoke(m_Parameters);
            }

            // Runs once the fade-in has completed: the target position is computed only now, then
            // brigade and camera jump there together.
            ComputeRespawnPosition();
            m_brigadeToRestore.MoveBrigadeTo(m_respawnPosition);
            CameraSystem.CameraSystem.Instance.MoveInstantlyTo(m_respawnPosition);
        }

        void OnStartFadeOut()
        {
            PlatformSystem.Instance.TriggerGarbageCollection();
        }

        void OnFadeOutCompleted()
        {
            if (OnDoorExit != null)
            {
                OnDoorExit.Invoke(m_Parameters);
            }

            // Ends the respawn begun in Update; together with the unfreeze and damage re-enable
            // below it reverses the steps taken there.
            m_RespawnSystem.SignalEndRespawn(RespawnType.DOOR);

            m_brigadeToRestore.GetFormationManager().Unfreeze();
            m_brigadeToRestore.DamageEnabled = true;

            m_brigadeToRestore = null;
        }

        private void OnDestroy()
        {
            if (Application.isPlaying)
            {
                // m_RespawnSystem is only assigned in WarmUpStart, so the unsubscribe is skipped
                // when warm-up never reached it.
                if (m_RespawnSystem != null)
                {
                    m_RespawnSystem.UnsubscribeToStartRespawn(m_onRespawnStartMethod);
                    m_RespawnSystem.UnsubscribeToEndRespawn(m_onRespawnEndMethod);
                }

                if (mEnteringAreaBh != null)
                {
                    mEnteringAreaBh.UnregisterOnEnterChange(OnEnterChanged);
                }
            }
        }

        private void OnRespawnStart(RespawnType type)
        {
            mCanRespawn = false;
        }

        private void OnRespawnEnd(RespawnType type)
        {
            mCanRespawn = true;
        }

        private void Update()
        {
            // All four must hold: play mode, no respawn in progress, the interaction input active
            // this frame, and a brigade inside the area.
            if (Application.isPlaying &&
                mCanRespawn &&
                Brigade.BrigadeInputManager.Interaction &&
                m_brigade != null)
            {
                // teleportTargetID is resolved through the scene reference system at press time.
                m_targetTeleportGameObject = m_srSystem.Get(teleportTargetID);
                if (m_targetTeleportGameObject == null)
                {
                    Debug.LogError("RoomDoor \"" + gameObject.name + "\"" + "disabled because respawn point is missing");
                    // Deactivating the door's GameObject stops further presses; the return leaves
                    // the brigade untouched since nothing has been frozen yet.
                    gameObject.SetActive(false);
                    return;
                }

                // Teleport
                {
                    m_brigadeToRestore = m_brigade;
                    // Freezing the formation and disabling damage hold the brigade still and
                    // unharmed during the fade; OnFadeOutCompleted undoes both.
                    m_brigadeToRestore.GetFormationManager().Freeze();
                    m_brigadeToRestore.DamageEnabled = false;

                    m_RespawnSystem.SignalStartRespawn(RespawnType.DOOR);

                    // Hands the fader the callbacks cached in WarmUpStart; the actual move happens
                    // in OnFadeInCompleted, not here.
                    m_Fader.DoFadeIn(m_OnFadeInCompleted,
                        m_OnStartFadeOut,
                        m_OnFadeOutCompleted,
                        m_FadeInBlackTime);
                }
            }
        }

        private void OnEnterChanged(bool entering, Collider2D collider)
        {
            if (entering)
            {
                // The brigade is looked for on the parent of the entering collider, not on the
                // collider's own GameObject.
                Transform parentTransform = collider.gameObject.transform.parent;
                if (parentTransform != null)
                {
                    m_brigade = parentTransform.GetComponent<Brigade>();
                }

                if (m_brigade != null)
                {
                    // Enabling the component turns on the Update polling for the interaction
                    // input.
                    enabled = true;
                }
            }
            else
            {
                // Any exit clears the brigade and stops polling, whichever collider left.
                m_brigade = null;
                enabled = false;
            }
        }

        private void ComputeRespawnPosition()
        {
            if (respawnOnTerrain)
            {
                // Casts straight down from the target with no length limit, so a target placed
                // above ground puts the brigade on the first terrain surface below it; for example
                // a target at (4, 10) over ground at y = 2 gives (4, 2).
                RaycastHit2D hit = Physics2D.Raycast(m_targetTeleportGameObject.transform.position, Vector2.down, Mathf.Infinity, terrainMask);
                if (hit.collider != null)
                {
                    m_respawnPosition = hit.point;
                }
            }
            else
            {
                // Without terrain correction the target's own position is used as is.
                m_respawnPosition = m_targetTeleportGameObject.transform.position;
            }
        }
    }
}
