/*
 * Unity component that owns the brigade's formations: it builds the shared reference object,
 * tracks which formations are unlocked and switches the active one. Update runs the active
 * formation and caches the first formation that requests activation, and FixedUpdate applies that
 * request. When the active formation needs a reset, FixedUpdate tries its fallback and then the
 * fail formation. Each switch goes through TryActivateFormation, and the interpolator's completion
 * callback OnFormationReady marks it done. Unlocks are saved as formation ids and rolled back on a
 * checkpoint respawn.
 */
namespace Storybook
{
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using global::UnityEngine;
	using global::UnityEngine.Events;
	using global::Storybook.CameraSystem;

	public class FormationManager : MonoBehaviour
	{
		/// <summary>
		/// Serializable snapshot of the unlocked formations as ids, which Start turns back into
		/// formations through AddFormationById.
		/// </summary>
		[Serializable]
        public class FormationManagerSaveState
        {
            public List<ObjectId> availableFormationList = new List<ObjectId>();
        }
		
        public Brigade brigade;

        public LayerMask layersMaskFormationChange;

        public GameObject formationGameObjectPrefab;

        /// <summary>
        /// Shared object that SetupFormations instantiates from formationGameObjectPrefab and
        /// AddFormation hands to each formation; the camera is aimed at it after Start.
        /// </summary>
        [NonSerialized]
        protected GameObject m_formationGameObject;
        /// <summary>
        /// Component taken from m_formationGameObject; its onInterpolationCompleted event calls
        /// OnFormationReady.
        /// </summary>
        [NonSerialized]
        protected FormationInterpolator m_formationInterpolator;

        [Header("Basic formations")]
        public StandardFormation standardFormation = new StandardFormation();
        public LineFormation lineFormation = new LineFormation();
        public WheelFormation wheelFormation = new WheelFormation();
        public ColumnFormation columnFormation = new ColumnFormation();

        [Header("Special formations")]
        public GlideFormation glideFormation;
        public HangFormation hangFormation;
        public DashFormation dashFormation;
        public CometFormation cometFormation;
        public PullPushFormation pullPushFormation;
        public PyramidFormation pyramidFormation;
        public PetrifiedFormation petrifiedFormation;
        public FailFormation failFormation;

        [Header("Debug")]
        [Tooltip("Draw the collision shape used to test the physics compatibility of a formation")]
        public bool drawCollisionActivationTest = false;
        [Tooltip("Two colors for each segment: blue and green")]
        public bool drawConvexHull = false;
        [Tooltip("The base of the Object Minimum Bounding Box will be drawn in green")]
        public bool drawOMBB = false;

        [Header("Events")]
        [Tooltip("Invoked when the player cannot activate a formation")]
        public UnityEvent formationFailEvent;

        [NonSerialized]
        private IFormation m_activeFormation;

        [NonSerialized]
        private IFormation m_defaultFormation;
        /// <summary>
        /// While true, CanUpdate returns false, so neither Update nor FixedUpdate advances the
        /// active formation.
        /// </summary>
        private bool m_formationFrezeed = false;
        /// <summary>
        /// Cleared when an activation starts and set again by OnFormationReady once the
        /// interpolation completes.
        /// </summary>
        private bool m_formationReady = false;

        /// <summary>
        /// Written in Update and consumed in FixedUpdate; each frame only the first requesting
        /// formation in list order is recorded.
        /// </summary>
        private IFormation m_cachedActivationFormation;

        /// <summary>
        /// Formations passed to AddFormation; a removed formation stays here and only its
        /// availability flag changes.
        /// </summary>
        [NonSerialized]
        private List<IFormation> m_formationList = new List<IFormation>();

        /// <summary>
        /// Every formation the manager owns, searched by AddFormationById so that any of them can
        /// be unlocked by id.
        /// </summary>
        [NonSerialized]
        private List<IFormation> m_allFormationList = new List<IFormation>();

        /// <summary>
        /// Formations added since the last checkpoint activation; a checkpoint respawn makes each
        /// of them unavailable again.
        /// </summary>
        [NonSerialized]
        private List<IFormation> m_addedFormationFromLastCheckpoint = new List<IFormation>();

        private FormationManagerSaveState m_formationManagerSaveState = new FormationManagerSaveState();

        public FormationManager()
		{
			
		}
		
		/// <summary>
		/// Resets the save state to the three formations unlocked from the start: standard,
		/// petrified and fail.
		/// </summary>
		public void InitFormationManagerSaveState()
        {
            // init availableFormationList only with the Standard Formation
			m_formationManagerSaveState.availableFormationList.Clear();

            m_formationManagerSaveState.availableFormationList.Add(standardFormation.GetFormationID());
			m_formationManagerSaveState.availableFormationList.Add(petrifiedFormation.GetFormationID());
			m_formationManagerSaveState.availableFormationList.Add(failFormation.GetFormationID());
        }

        public void PrepareFormationManagerSaveState()
        {
            // Rebuilt from m_formationList, skipping formations later marked unavailable
            // by a checkpoint respawn, so their ids are not saved.
            m_formationManagerSaveState.availableFormationList.Clear();

            for (int i = 0; i < m_formationList.Count; ++i)
            {
                if (!m_formationList[i].IsFormationAvailable())
                {
                    continue;
                }
                m_formationManagerSaveState.availableFormationList.Add(m_formationList[i].GetFormationID());
            }
        }

        public FormationManagerSaveState SaveStateData
        {
            get 
            {
                return m_formationManagerSaveState;
            }
            set
            {
                m_formationManagerSaveState = value;
            }
        }

        /// <summary>
        /// Order matters here: availability is cleared first, SetupFormations must create the
        /// reference object before AddFormation hands it out, and the standard formation is placed
        /// before it becomes the default and is activated.
        /// </summary>
        private void Start()
        {
            // neutral formation are not available unless we explicitly do it here !
            standardFormation.SetFormationAvailable(false);
			petrifiedFormation.SetFormationAvailable(false);
			failFormation.SetFormationAvailable(false);
            lineFormation.SetFormationAvailable(false);
            wheelFormation.SetFormationAvailable(false);
            columnFormation.SetFormationAvailable(false);
			
			// the backup formation are not available unless we explicitly do it here !
			glideFormation.SetFormationAvailable(false);
            hangFormation.SetFormationAvailable(false);
            dashFormation.SetFormationAvailable(false);
            cometFormation.SetFormationAvailable(false);
            pullPushFormation.SetFormationAvailable(false);
            pyramidFormation.SetFormationAvailable(false);
			
            // All formation list
            m_allFormationList.Add(standardFormation);
            m_allFormationList.Add(petrifiedFormation);
            m_allFormationList.Add(failFormation);
            m_allFormationList.Add(lineFormation);
            m_allFormationList.Add(wheelFormation);
            m_allFormationList.Add(columnFormation);
            m_allFormationList.Add(glideFormation);
            m_allFormationList.Add(hangFormation);
            m_allFormationList.Add(dashFormation);
            m_allFormationList.Add(cometFormation);
            m_allFormationList.Add(pullPushFormation);
            m_allFormationList.Add(pyramidFormation);

            SetupFormations();
            m_formationList.Clear();

            // If we have all the characters, add all formations
            if (brigade.allCharacterList.Count == brigade.startCharacterList.Count)
            {
                // When the starting roster already holds every character, all twelve formations
                // are unlocked and the save state is ignored.
                AddFormation(standardFormation);
                AddFormation(petrifiedFormation);
                AddFormation(failFormation);
                AddFormation(lineFormation);
                AddFormation(wheelFormation);
                AddFormation(columnFormation);
                AddFormation(glideFormation);
                AddFormation(hangFormation);
                AddFormation(dashFormation);
                AddFormation(cometFormation);
                AddFormation(pullPushFormation);
                AddFormation(pyramidFormation);
            }
            else
            {
                // add formation unlocked at the beginning (useful for debug)
                for (int i = 0; i < m_allFormationList.Count; ++i)
                {
                    IFormation formation = m_allFormationList[i];

                    if (formation.DebugAddAtStart())
                    {
                        AddFormation(formation);
                    }
                }

                // restore available formation in save state
                // (standard and petrified were already added if needed : we don't need to manage this right here)
                for (int i = 0; i < m_formationManagerSaveState.availableFormationList.Count; ++i)
                {
                    // An id that matches no known formation adds nothing, and an id already added
                    // only sets that formation available again.
                    AddFormationById(m_formationManagerSaveState.availableFormationList[i]);
                }
            }

            // Set Brigade at the origin of the level
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;

            // Default formation will spawn at the start position
            standardFormation.MoveFormationTo(FormationStartPointSystem.Instance.GetStartPosition(), true);
            // The camera target is set through a coroutine at the end of the frame rather than
            // right away.
            StartCoroutine(WaitNextFrameAndSetCameraTarget(m_formationGameObject.transform));

            m_defaultFormation = standardFormation;
            // This activation is forced, so it does not depend on CanBeActivated.
            ActivateDefaultFormation(0.0f);
        }

		private void Update()
		{
            if (CanUpdate())
            {
                if (m_activeFormation != null)
                {
                    m_activeFormation.UpdateFormation();
                }
            }

            // Formation change request
            foreach (IFormation formation in m_formationList)
            {
                // Requests are polled even when CanUpdate is false, so a request recorded while
                // paused is applied by FixedUpdate once updates resume.
                if (formation.IsActivationRequest())
                {
                    m_cachedActivationFormation = formation;
                    break;
                }
            }
		}

        private void FixedUpdate()
        {
            if (CanUpdate())
            {
                if (m_activeFormation != null)
                {
                    m_activeFormation.FixedUpdateFormation();
                }

                // Nothing in this method reassigns blockMotion, so every MoveFormationTo call here
                // passes false.
                bool blockMotion = false;

                // Priority to special formation
                foreach (IFormation formation in m_formationList)
                {
                    // Read again on each pass because a successful activation inside this loop
                    // changes m_activeFormation.
                    bool motionBlockedBySpecial = m_activeFormation != null && m_activeFormation.GetFormationModule().IsMotionBlocked;
                    // if no change pending
                    // and active formation is a special one or is not requesting formation change anymore
                    // and formation can be activated at the moment, do it !
                    if (!motionBlockedBySpecial && formation != m_activeFormation && (m_cachedActivationFormation != null) && formation == m_cachedActivationFormation && !m_activeFormation.IsInTransition())
                    {
                        // Cleared before the attempt, so a failed activation is not retried unless
                        // Update records the request again.
                        m_cachedActivationFormation = null;
                        if (m_activeFormation != null)
                        {
                            // The new formation is placed at the current formation's position
                            // before it is activated.
                            formation.MoveFormationTo(m_activeFormation.GetFormationPosition(), blockMotion);
                        }
                        bool success = TryActivateFormation(formation);
                        if (!success)
                        {
                            // On failure the brigade records the refused formation, which modules
                            // read back through FormationFailed, and formationFailEvent is raised.
                            brigade.FormationActivationFailed = formation;
                            formation.OnFormationFail();
                            if (formationFailEvent != null)
                            {
                                formationFailEvent.Invoke();
                            }
                        }
                    }
                }

                // check active formation integrity
                if ((m_activeFormation != null) && m_activeFormation.NeedReset()
                    && !m_activeFormation.IsInTransition())
                {
                    // The fallback is looked up only among added formations, matched on the
                    // numeric Id.
                    IFormation fallbackFormation = GetFormationById(m_activeFormation.GetFallbackFormationId());
                    // A formation can name itself as its fallback; in that case it is not moved,
                    // only activated again.
                    if (fallbackFormation != m_activeFormation)
                    {
                        fallbackFormation.MoveFormationTo(m_activeFormation.GetFormationPosition(), blockMotion);
                    }
                    bool success = TryActivateFormation(fallbackFormation);

                    // When the fallback is refused, the fail formation takes over and remembers
                    // the fallback id; the check against failFormation keeps the fail formation
                    // from replacing itself.
                    if ((success == false) && (m_activeFormation != failFormation))
                    {
                        m_activeFormation.OnFallbackFormationFail();
                        failFormation.fallbackFormation = fallbackFormation.GetFormationID();
                        // Not forced, so the fail formation can also be refused, and then the
                        // current formation stays active.
                        TryActivateFormation(failFormation);
                    }
                }
            }
        }

        /// <summary>
        /// Shared gate for Update and FixedUpdate: false while the brigade is respawning, dead or
        /// paused, or while the manager is frozen.
        /// </summary>
        private bool CanUpdate()
        {
            return !brigade.IsRespawning() && !brigade.IsBrigadeDead() && !m_formationFrezeed && !brigade.IsPaused;
        }

		public IFormation GetActiveFormation()
		{
			return m_activeFormation;
		}

        /// <summary>
        /// Reconfigures slots, audio and effects for each listed formation the brigade still
        /// supports, then clears the active formation.
        /// </summary>
        public void RecreateFormations()
        {
            // Don't do m_formationList.Clear() because some formations are set non available no longer match between each frame
            // while brigade characters are dying ...
            // This is just a partial rebuild that doesn't require disabling standard formations !

            // the list contain only available formations !
            foreach (IFormation formation in m_formationList)
            {
                if (formation.IsSupported(brigade))
                {
                    formation.SetFormationManager(this);
                    formation.ConfigureSlots(brigade);
                    formation.SetupAudioInput(true);
                    formation.SetupEffectInput(true);
                }
            }

            // With no active formation, the next ActivateDefaultFormation neither moves the
            // default nor deactivates a previous formation.
            m_activeFormation = null;
        }

        public GameObject GetFormationReference()
        {
            return m_formationGameObject;
        }

        /// <summary>
        /// Subscribed to the interpolator in SetupFormations, so it runs when a formation switch
        /// finishes interpolating.
        /// </summary>
        public void OnFormationReady()
        {
            m_activeFormation.ActivateFormationComplete();
            m_formationReady = true;

            // Break brigade if it's dead (needed if we switch from a formation to another one during death animation)
            if (brigade.IsBrigadeDead())
            {
                BreakFormation();
            }
        }

        public void BreakFormation()
        {
            // Skipped during a transition; OnFormationReady calls this again once the transition
            // ends if the brigade died in the meantime.
            if (m_activeFormation != null
                && !m_activeFormation.IsInTransition())
            {
                m_activeFormation.BreakFormation();
            }
        }

        public void Freeze()
        {
            // The flag guard means repeated Freeze or Unfreeze calls reach the formation only
            // once.
            if (!m_formationFrezeed)
            {
                m_activeFormation.FreezeFormation();
                m_formationFrezeed = true;
            }
        }

        public void Unfreeze()
        {
            if (m_formationFrezeed)
            {
                m_activeFormation.UnfreezeFormation();
                m_formationFrezeed = false;
            }
        }

        public void ResetSpeed()
        {
            m_activeFormation.ResetSpeed();
        }

        /// <summary>
        /// Forces the default formation active, passing time to ActivateFormationStart; nothing
        /// happens when the default is already active.
        /// </summary>
        public void ActivateDefaultFormation(float time = 0.0f)
		{
			// Unfreezes first so that CanUpdate lets the default formation run after the switch.
			if (m_formationFrezeed)
			{
                Unfreeze();
			}
			
			if (m_activeFormation != m_defaultFormation)
			{
                if (m_activeFormation != null)
                {
                    bool blockMotion = false;
                    m_defaultFormation.MoveFormationTo(m_activeFormation.GetFormationPosition(), blockMotion);
                }
				TryActivateFormation(m_defaultFormation, time, true);
			}
        }

        public bool IsFormationReady()
		{
            return m_formationReady;
		}

		public void LastFrameUpdate()
		{
			if (m_activeFormation != null)
			{
				m_activeFormation.LastFrameUpdate();
			}
		}

		/// <summary>
		/// Searches the full formation list, not just the added ones, and adds only the first
		/// match.
		/// </summary>
		public void AddFormationById(ObjectId formationId)
		{
			for (int i = 0; i < m_allFormationList.Count; ++i)
			{
				IFormation fomation = m_allFormationList[i];
				if (fomation.GetFormationID() == formationId)
				{
					AddFormation(fomation);
					break;
				}
			}
		}

        /// <summary>
        /// A second add only sets the formation available again. The first add wires it to this
        /// manager, the shared reference object and the interpolator, configures its slots, and
        /// records it for checkpoint rollback.
        /// </summary>
        public void AddFormation(IFormation formation)
        {
            // Clean list before editing
            if (!Application.isPlaying)
            {
                m_formationList.Clear();
            }

            // Check if formation was already added before toggle the availability flag
            for (int i = 0; i < m_formationList.Count; ++i)
            {
                if (m_formationList[i] == formation)
                {
                    formation.SetFormationAvailable(true);
                    return;
                }
            }

            m_formationList.Add(formation);

            // Add formation for the first time
            formation.SetFormationManager(this);
            formation.SetFormationGameObject(m_formationGameObject);
            formation.SetFormationInterpolator(m_formationInterpolator);
            formation.ConfigureSlots(brigade);
            formation.SetupAudioInput(false);
            formation.SetupEffectInput(false);
			formation.SetFormationAvailable(true);
			
			// record all formations added
			m_addedFormationFromLastCheckpoint.Add(formation);
        }
		
		/// <summary>
		/// The formation stays in m_formationList, so a later AddFormation only sets it available
		/// again.
		/// </summary>
		public void RemoveFormation(IFormation formation)
		{
			// This one is removed because we did respawn on a checkpoint
			formation.SetFormationAvailable(false);
		}
		
		/// <summary>
		/// The list is kept after the loop, so a second respawn before the next checkpoint makes
		/// the same formations unavailable again.
		/// </summary>
		public void OnCheckpointRespawn(ObjectId id)
		{
			// we did respawn on a checkpoint : remove all formations added on this checkpoint
			for (int i = 0; i < m_addedFormationFromLastCheckpoint.Count; ++i)
			{
				IFormation formation = m_addedFormationFromLastCheckpoint[i];
				RemoveFormation(formation);
			}
		}
		
        public void OnCheckpointActivation(ObjectId id)
		{
			// we did pass a new checkpoint : all formations previously added are now considered as final
			m_addedFormationFromLastCheckpoint.Clear();
        }

        private void SetupFormations()
        {
            // Create the standard formation instance with a copy of the standard formation prefab
            if (m_formationGameObject != null)
            {
                // An earlier reference object is destroyed first so that only one instance exists.
                DestroyImmediate(m_formationGameObject);
            }
            // Parented under the brigade, tagged CameraTag and put on the brigade's layer.
            m_formationGameObject = Instantiate(formationGameObjectPrefab, brigade.gameObject.transform);
            m_formationGameObject.name = "FormationReference";
            m_formationGameObject.tag = "CameraTag";
            // Use brigade layer
            m_formationGameObject.layer = brigade.gameObject.layer;

            m_formationInterpolator = m_formationGameObject.GetComponent<FormationInterpolator>();
            m_formationInterpolator.onInterpolationCompleted += OnFormationReady;

            FormationReference formationReference = m_formationGameObject.GetComponent<FormationReference>();
            formationReference.SetBrigade(brigade);
        }

        private IEnumerator WaitNextFrameAndSetCameraTarget(Transform targetTransform)
        {
            yield return new WaitForEndOfFrame();

            // While camera rails are enabled the camera target is left unchanged.
            if(!CameraSystem.CameraSystem.Instance.IsRailsEnabled)
			{
				CameraSystem.CameraSystem.Instance.SetTargetAndRemoveAllAsync(targetTransform, 0.0f);
			}
        }

        /// <summary>
        /// Returns false without changing anything when the formation is refused and not forced.
        /// Calls from FixedUpdate pass time as -1.
        /// </summary>
        private bool TryActivateFormation(IFormation formation, float time = -1.0f, bool forceActivation = false)
        {
            if (forceActivation || formation.CanBeActivated())
            {
                // Inform brigade that we need to start a new formation
                m_formationReady = false;

                // Clean previous formation
                IFormation previousFormation = m_activeFormation;
                if (previousFormation != null && previousFormation != formation)
                {
                    previousFormation.DeactivateController();
                }

                formation.ActivateFormationStart(previousFormation, time);

                // The previous formation gets its last frame update and is deactivated only after
                // the new formation has started from it.
                if ((previousFormation != null) && (previousFormation != formation))
                {
                    previousFormation.LastFrameUpdate();
                    previousFormation.DeactivateFormation();
                }

                // Start new formation
                m_activeFormation = formation;

                // True means the switch has started; m_formationReady stays false until
                // OnFormationReady runs.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches only added formations, comparing the Id members, and returns null when nothing
        /// matches.
        /// </summary>
        private IFormation GetFormationById(ObjectId formationId)
        {
            for (int i = 0; i < m_formationList.Count; ++i)
            {
                IFormation formation = m_formationList[i];
                if (formation.GetFormationID().Id == formationId.Id)
                {
                    return formation;
                }
            }

            return null;
        }
	}
}
