/*
 * Runs the portal book interaction as a three-state machine, ticked only while something is inside
 * the entering area. In WAIT_INTERACTION, interaction opens a closed book: it unlocks this
 * location, resets the formation, locks brigade actions and picks a starting page. With the book
 * open, input jumps in, closes the book or turns pages. GOTO_DESTINATION waits out the jump timer,
 * hides the brigade, records the trip in PortalSystem and starts an asynchronous save. OnSlotSaved
 * then hands the move to PortalRespawnCoordinator. When the brigade enters the area of the
 * destination portal, OUT_FROM_PORTAL waits for the level load and fade to finish before restoring
 * control.
 */
using Storybook;
using UnityEngine;

namespace Storybook
{
    public class PortalController : MonoBehaviour
    {
        [Header("General")]
        [Tooltip("Interaction Area GameObject")]
        public EnteringAreaBehaviour enteringAreaBehaviour;
        [Tooltip("Portal handler")]
        public Portal portal;
        [Tooltip("Book/Portal Animation")]
        public PortalAnimation portalAnimation;
        [Tooltip("Brigade id reference")]
        public ObjectId brigadeRefId;

        [Header("Animation state ID")]
        public ObjectId animationClosedId;
        public ObjectId animationOpenId;

        [Header("Enter scene")]
        public float enterSceneDuration = 0.0f;
        public float jumpStrenght = 1.3f;

        [Header("Pop out scene")]
        public float popOutSceneDuration = 0.0f;

        // portal state
        private enum PortalControlerState
        {
            WAIT_INTERACTION,
            GOTO_DESTINATION,
            OUT_FROM_PORTAL
        }
        /// <summary>
        /// Every controller starts waiting for interaction.
        /// </summary>
        PortalControlerState m_portalControllerState = PortalControlerState.WAIT_INTERACTION;

        private Brigade m_brigade = null;
        private PortalRespawnCoordinator m_respawnCoordinator = new PortalRespawnCoordinator();

        // enter
        private float m_enterSceneTimer = 0.0f;
        /// <summary>
        /// Lets the respawn point be activated on the first plain entry only. It is cleared on that
        /// entry, on arrival through a portal, and once a level load completes.
        /// </summary>
        private bool m_activateRespawnPoint = true;

        // pop out
        private float m_popOutSceneTimer = 0.0f;
        /// <summary>
        /// Set by the LevelSystem load-complete callback. OUT_FROM_PORTAL does not count down until
        /// it is true.
        /// </summary>
        private bool m_loadCompleted = false;
        /// <summary>
        /// Kept in a field so the same listener instance is used to subscribe and to unsubscribe.
        /// </summary>
        private ListenerMethod<ObjectId, SaveGameMessage> m_saveSlotEventListener;

        void Start()
        {
            m_brigade = SceneReferenceSystem.Instance.Get(brigadeRefId).GetComponent<Brigade>();
            m_respawnCoordinator.InitRespawnCoordinator(m_brigade);

            m_saveSlotEventListener = new ListenerMethod<ObjectId, SaveGameMessage>(OnSlotSaved);

            // Disabled until OnEnterChange reports an entry, so Update runs only while the area is
            // occupied.
            enabled = false;
            enteringAreaBehaviour.RegisterOnEnterChange(OnEnterChange);
            m_loadCompleted = false;
            // OnLoadCompleted unsubscribes itself, so it runs at most once. OnDestroy removes it
            // again in case it never fired.
            LevelSystem.Instance.SubscribeToLoadComplete(OnLoadCompleted);

        }

        void OnDestroy()
        {
            LevelSystem.Instance.UnsubscribeFromLoadComplete(OnLoadCompleted);
        }

        void Update()
        {
            switch(m_portalControllerState)
            {
                case PortalControlerState.WAIT_INTERACTION:
                    UpdateWaitInteractionState();
                    break;
                case PortalControlerState.GOTO_DESTINATION:
                    UpdateGoToDestinationState();
                    break;
                case PortalControlerState.OUT_FROM_PORTAL:
                    UpdateOutFromPortalState();
                    break;
            }
        }

        private void OnEnterChange(bool entered, Collider2D collider)
        {
            // Leaving the area disables Update whatever the current state is.
            enabled = entered;

            if (entered)
            {
                PortalSystem portalSystem = PortalSystem.Instance;
                PortalLocationInfo activeDestination = portalSystem.GetActiveDestination();

                // if current portal destination is the same as the destination activated
                // this means that the brigade comes from another portal and we need to move it to this destination
                if (activeDestination != null && activeDestination.locationId == portal.associatedLocationId)
                {
                    // out of the portal
                    m_activateRespawnPoint = false;
                    // Control stays frozen and the UI stays hidden until UpdateOutFromPortalState
                    // finishes the pop-out.
                    m_brigade.GetFormationManager().Freeze();

                    m_portalControllerState = PortalControlerState.OUT_FROM_PORTAL;
                    m_popOutSceneTimer = popOutSceneDuration;

                    portalAnimation.SetUIDisabled();

                    // The book opens on the last used page and plays its open state while the
                    // brigade emerges.
                    portal.SetLastUsedLocationAsDestination();
                    portal.OpenPortal();
                }
                // we are on the second visit so we can simply restore destination and activate
                else
                {
                    if (m_activateRespawnPoint)
                    {
                        m_activateRespawnPoint = false;
                        // Stat refill is blocked for this checkpoint before the respawn point is
                        // activated.
                        m_brigade.BlockRefillStatsOnNextCheckpoint();

                        portal.ActivateRespawnPoint();
                    }

                    m_portalControllerState = PortalControlerState.WAIT_INTERACTION;
                }
            }
        }

        private void OnLoadCompleted()
        {
            m_loadCompleted = true;
            m_activateRespawnPoint = false;

            LevelSystem.Instance.UnsubscribeFromLoadComplete(OnLoadCompleted);
        }

        private void MoveToDestination(Vector3 position, string sceneName)
        {
            m_respawnCoordinator.GoToDestination(position, sceneName);
            portal.ClosePortal();
        }

        private void UpdateWaitInteractionState()
        {
            // Input counts only once the animator has reached the open state, so presses during
            // the opening animation are ignored.
            if (portal.IsPortalOpen() && portalAnimation.IsCurrentAnimation(animationOpenId))
            {
                // portal is open
                Brigade.BrigadeInputManager.UpdatePortalInteraction();

                // The else-if chain handles one action per frame. Interaction has priority, then
                // close, next and previous.
                if (Brigade.BrigadeInputManager.Interaction)
                {
                    m_enterSceneTimer = enterSceneDuration;

                    // trigger animation (-jump)
                    Brigade.BrigadeInputManager.Jump = jumpStrenght;

                    m_portalControllerState = PortalControlerState.GOTO_DESTINATION;
                }
                else if (Brigade.BrigadeInputManager.ClosePortalAction)
                {
                    Brigade.BrigadeInputManager.LockBrigadeActions(false);
                    portal.ClosePortal();
                }
                else if (Brigade.BrigadeInputManager.PortalSelectNext)
                {
                    portal.SetNextDestinationCurrent();
                }
                else if (Brigade.BrigadeInputManager.PortalSelectPrev)
                {
                    portal.SetPrevDestinationCurrent();
                }
            }
            else if (!portal.IsPortalOpen() && portalAnimation.IsCurrentAnimation(animationClosedId) && Brigade.BrigadeInputManager.Interaction)
            {
                PortalSystem portalSystem = PortalSystem.Instance;
                // Unlocking this portal's own location makes it selectable from other portals of
                // the same type.
                portalSystem.UnlockPortalLocation(portal.portalType, portal.associatedLocationId);

                FormationManager formationManager = m_brigade.GetFormationManager();
                formationManager.ActivateDefaultFormation(0f);
                formationManager.ResetSpeed();

                // portal book is closed, open it
                Brigade.BrigadeInputManager.LockBrigadeActions(true);

                // set available destinations
                portal.SetFirstDestination();

                portal.OpenPortal();
            }
        }

        private void UpdateGoToDestinationState()
        {
            // With enterSceneDuration 0, this finishes on the first frame in this state.
            m_enterSceneTimer -= Time.deltaTime;

            if (m_enterSceneTimer <= 0.0f)
            {
                m_brigade.GetFormationManager().Freeze();
                m_brigade.SetVisibility(false);

                // update portal system data
                // getting destination location information
                PortalLocationInfo destinationLocationInfo = portal.GetCurrentDestination();

                PortalSystem portalSystem = PortalSystem.Instance;
                // The destination portal's controller later finds this through
                // GetActiveDestination and switches to OUT_FROM_PORTAL.
                portalSystem.ActivatePortalDestination(portal.portalType, portal.associatedLocationId, destinationLocationInfo.locationId);

                // Listen for save game event to access to the save loaded right after movetodestination (wait for it before)
                // otherwise we are in load state restoring the loaded data (not the one we want to serialize for portal case)
                SaveSystem.Instance.SubscribeToSlotSavedEvent(m_saveSlotEventListener);
                SaveInCurrentSlot();

                // The state stays GOTO_DESTINATION, but with Update stopped, the flow continues
                // only in OnSlotSaved.
                enabled = false;
            }
        }

        private void OnSlotSaved(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            // Unsubscribing first keeps later saves from triggering another move.
            SaveSystem.Instance.UnsubscribeFromSlotSavedEvent(m_saveSlotEventListener);

            // once save completed, move to scene and do fade in
            PortalLocationInfo destinationLocationInfo = portal.GetCurrentDestination();
            MoveToDestination(destinationLocationInfo.position, destinationLocationInfo.sceneName);
        }

        private void UpdateOutFromPortalState()
        {
            Fader fader = EffectSystem.Instance.GetRespawnFader();

            // The pop-out timer runs only after the load has completed and the respawn fade has
            // ended.
            if (m_loadCompleted && !fader.IsFading())
            {
                m_popOutSceneTimer -= Time.deltaTime;

                if (m_popOutSceneTimer <= 0.0f)
                {
                    m_brigade.GetFormationManager().Unfreeze();

                    PortalSystem portalSystem = PortalSystem.Instance;
                    // Clearing the active destination keeps later entries into this area from
                    // being treated as arrivals.
                    portalSystem.DeactivatePortalDestination();

                    Brigade.BrigadeInputManager.LockBrigadeActions(false);
                    m_portalControllerState = PortalControlerState.WAIT_INTERACTION;
                    m_brigade.SetVisibility(true);

                    // Closing here returns the book to its closed state for the next interaction.
                    portal.ClosePortal();

                    portalAnimation.SetUIEnabled();
                    SectorNameSystem.Instance.ForceSectorName(portal.associatedSectorName);

                    m_brigade.BlockRefillStatsOnNextCheckpoint();
                    portal.ActivateRespawnPoint();
                }
            }
        }

        /// <summary>
        /// Forces the portal's sector name, then requests an asynchronous save of only the
        /// checkpoint section.
        /// </summary>
        private void SaveInCurrentSlot()
        {
            SectorNameSystem.Instance.ForceSectorName(portal.associatedSectorName);

            SaveSystem saveSystem = SaveSystem.Instance;
            // The as cast yields null unless the save config is a StorybookSaveGameDataConfig, and
            // the next line relies on it.
            StorybookSaveGameDataConfig storyBookSaveGameConfig = saveSystem.SaveGameDataConfig as StorybookSaveGameDataConfig;

            SaveSystem.Instance.SaveSectionInCurrentSlot(storyBookSaveGameConfig.GetCheckpointSectionId(), null, SaveSystem.OperationMode.ASYNC);
        }
    }
}
